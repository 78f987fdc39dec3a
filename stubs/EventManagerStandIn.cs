using System;
using System.Reflection;
using System.Runtime.InteropServices;
using igfxEMLib;

/// <summary>
/// Managed side of the stand-in for the driver's event manager (stubs/eventmanager.c), compiled
/// into the example and the tests. It also does the runtime's part for ComEventInterface, which
/// Mono leaves undone.
/// </summary>
internal static class EventManagerStandIn
{
	/// <summary>
	/// DispIds of the four notices, as _ITheEventManagerEvents numbers them.
	/// </summary>
	public const int DisplayChange = 1, DeviceChange = 2, PowerChange = 3, DWMCompositionChange = 4;

	private const string Library = "eventmanager";

	[DllImport(Library)]
	private static extern IntPtr em_create();

	[DllImport(Library)]
	private static extern int em_send(IntPtr manager, int dispId, _CUI_EVENTS theEvent, _DEVICE_STATUS theStatus);

	[DllImport(Library)]
	private static extern int em_sink_count(IntPtr manager);

	[DllImport(Library)]
	private static extern int em_point_refs(IntPtr manager);

	/// <summary>
	/// A new event manager, as Marshal.GetObjectForIUnknown wraps it.
	/// </summary>
	public static object Create()
	{
		IntPtr manager = em_create();
		try
		{
			return Marshal.GetObjectForIUnknown(manager);
		}
		finally
		{
			Marshal.Release(manager);
		}
	}

	/// <summary>
	/// The runtime's part: creates the EventProvider that the events interface names, with the
	/// event manager.
	/// </summary>
	public static _ITheEventManagerEvents_Event Events(object manager)
	{
		ComEventInterfaceAttribute attribute = (ComEventInterfaceAttribute)Attribute.GetCustomAttribute(typeof(_ITheEventManagerEvents_Event), typeof(ComEventInterfaceAttribute));
		return (_ITheEventManagerEvents_Event)Activator.CreateInstance(attribute.EventProvider, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { manager }, null);
	}

	/// <summary>
	/// Has the event manager send one notice to every advised sink; returns how many it called.
	/// </summary>
	public static int Send(object manager, int dispId, _CUI_EVENTS theEvent = _CUI_EVENTS.CUI_EVENT_NONE, _DEVICE_STATUS theStatus = _DEVICE_STATUS.NONE)
	{
		return OnNative(manager, pointer => em_send(pointer, dispId, theEvent, theStatus));
	}

	/// <summary>
	/// How many sinks the event manager's connection point holds.
	/// </summary>
	public static int SinkCount(object manager)
	{
		return OnNative(manager, em_sink_count);
	}

	/// <summary>
	/// The connection point's reference count: 1 when only the event manager holds it.
	/// </summary>
	public static int PointReferences(object manager)
	{
		return OnNative(manager, em_point_refs);
	}

	private static int OnNative(object manager, Func<IntPtr, int> call)
	{
		IntPtr pointer = Marshal.GetIUnknownForObject(manager);
		try
		{
			return call(pointer);
		}
		finally
		{
			Marshal.Release(pointer);
		}
	}
}
