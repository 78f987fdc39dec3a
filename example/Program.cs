using System;
using System.Linq;
using igfxEMLib;

/// <summary>
/// Subscribes one handler to each of the event manager's four notices, has the stand-in send each
/// notice, then removes the handlers and sends them again.
/// </summary>
internal static class Program
{
	private static void Main()
	{
		object manager = EventManagerStandIn.Create();
		_ITheEventManagerEvents_Event events = EventManagerStandIn.Events(manager);

		_ITheEventManagerEvents_InitiateDisplayChangeEventHandler display = () => Console.WriteLine("display changed");
		_ITheEventManagerEvents_InitiateDeviceChangeEventHandler device = (theEvent, theStatus) => Console.WriteLine("device changed: " + string.Join(" | ", Enum.GetValues(typeof(_CUI_EVENTS)).Cast<_CUI_EVENTS>().Where(flag => flag != 0 && (theEvent & flag) == flag)) + ", " + theStatus);
		_ITheEventManagerEvents_InitiatePowerChangeEventHandler power = () => Console.WriteLine("power changed");
		_ITheEventManagerEvents_InitiateDWMCompositionChangeEventHandler composition = () => Console.WriteLine("desktop composition changed");
		events.InitiateDisplayChange += display;
		events.InitiateDeviceChange += device;
		events.InitiatePowerChange += power;
		events.InitiateDWMCompositionChange += composition;
		SendAll(manager);

		events.InitiateDisplayChange -= display;
		events.InitiateDeviceChange -= device;
		events.InitiatePowerChange -= power;
		events.InitiateDWMCompositionChange -= composition;
		Console.WriteLine("handlers removed; the same notices again reach " + SendAll(manager) + " sinks");
	}

	/// <summary>
	/// Sends the four notices; returns how many sinks they reached.
	/// </summary>
	private static int SendAll(object manager)
	{
		return EventManagerStandIn.Send(manager, EventManagerStandIn.DisplayChange)
			+ EventManagerStandIn.Send(manager, EventManagerStandIn.DeviceChange, _CUI_EVENTS.CUI_EVENT_HOTPLUG | _CUI_EVENTS.CUI_EVENT_DOCK, _DEVICE_STATUS.ARRIVAL)
			+ EventManagerStandIn.Send(manager, EventManagerStandIn.PowerChange)
			+ EventManagerStandIn.Send(manager, EventManagerStandIn.DWMCompositionChange);
	}
}
