using System.Runtime.InteropServices;

namespace igfxEMLib
{
	/// <summary>
	/// Events of the driver's event manager. A caller casts the event manager object to this
	/// interface; the runtime then routes each add and remove to the provider it creates with that
	/// object.
	/// </summary>
	[ComEventInterface(typeof(_ITheEventManagerEvents), typeof(_ITheEventManagerEvents_EventProvider))]
	[ComVisible(false)]
	public interface _ITheEventManagerEvents_Event
	{
		event _ITheEventManagerEvents_InitiateDisplayChangeEventHandler InitiateDisplayChange;

		event _ITheEventManagerEvents_InitiateDeviceChangeEventHandler InitiateDeviceChange;

		event _ITheEventManagerEvents_InitiatePowerChangeEventHandler InitiatePowerChange;

		event _ITheEventManagerEvents_InitiateDWMCompositionChangeEventHandler InitiateDWMCompositionChange;
	}
}
