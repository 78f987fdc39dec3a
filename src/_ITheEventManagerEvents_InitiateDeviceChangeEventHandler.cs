/*
 * Handler type for DispId 2; receives the event and status the source passes.
 */
using System.Runtime.InteropServices;

namespace igfxEMLib
{
	[ComVisible(false)]
	public delegate void _ITheEventManagerEvents_InitiateDeviceChangeEventHandler(_CUI_EVENTS theEvent, _DEVICE_STATUS theStatus);
}
