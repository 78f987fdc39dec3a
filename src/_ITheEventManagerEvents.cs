/*
 * Dispatch-only event interface: the source calls these four methods by DispId, the sink helper
 * implements them, and the provider finds its connection point by this interface's GUID.
 */
using System.Runtime.InteropServices;

namespace igfxEMLib
{
	[ComImport]
	[Guid("21C52ECD-6FC8-4FD0-9305-7E09D9BA77F3")]
	[TypeLibType(TypeLibTypeFlags.FDispatchable)]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface _ITheEventManagerEvents
	{
		[DispId(1)]
		void InitiateDisplayChange();

		[DispId(2)]
		void InitiateDeviceChange(_CUI_EVENTS theEvent, _DEVICE_STATUS theStatus);

		[DispId(3)]
		void InitiatePowerChange();

		[DispId(4)]
		void InitiateDWMCompositionChange();
	}
}
