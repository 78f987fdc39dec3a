/*
 * Handler type for DispId 4, hidden from COM, taking no arguments.
 */
using System.Runtime.InteropServices;

namespace igfxEMLib
{
	[ComVisible(false)]
	public delegate void _ITheEventManagerEvents_InitiateDWMCompositionChangeEventHandler();
}
