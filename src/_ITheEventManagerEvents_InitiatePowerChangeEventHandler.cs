/*
 * Handler type for DispId 3, hidden from COM, taking no arguments.
 */
using System.Runtime.InteropServices;

namespace igfxEMLib
{
	[ComVisible(false)]
	public delegate void _ITheEventManagerEvents_InitiatePowerChangeEventHandler();
}
