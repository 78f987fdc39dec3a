/*
 * Handler type for DispId 1, hidden from COM, taking no arguments.
 */
using System.Runtime.InteropServices;

namespace igfxEMLib
{
	[ComVisible(false)]
	public delegate void _ITheEventManagerEvents_InitiateDisplayChangeEventHandler();
}
