using System.Collections.Generic;
using igfxEMLib;
using Xunit;

/// <summary>
/// Subscribes through the provider as the runtime joins it to the stand-in's event manager.
/// </summary>
public class EventProviderTests
{
	private readonly object m_Manager = EventManagerStandIn.Create();

	private readonly _ITheEventManagerEvents_Event m_Events;

	/// <summary>
	/// All four handlers share this list, so the order of its entries follows the order of the
	/// sends in SendAll.
	/// </summary>
	private readonly List<string> m_Received = new List<string>();

	/// <summary>
	/// Handlers are kept in fields so that each removal passes the same delegate that was added,
	/// since a newly written lambda would not match it.
	/// </summary>
	private readonly _ITheEventManagerEvents_InitiateDisplayChangeEventHandler m_Display;

	private readonly _ITheEventManagerEvents_InitiateDeviceChangeEventHandler m_Device;

	private readonly _ITheEventManagerEvents_InitiatePowerChangeEventHandler m_Power;

	private readonly _ITheEventManagerEvents_InitiateDWMCompositionChangeEventHandler m_Composition;

	public EventProviderTests()
	{
		m_Events = EventManagerStandIn.Events(m_Manager);
		m_Display = () => m_Received.Add("display");
		// The flags are logged as their int value, and the assertions below expect HOTPLUG | DOCK
		// to give 20.
		m_Device = (theEvent, theStatus) => m_Received.Add("device " + (int)theEvent + " " + theStatus);
		m_Power = () => m_Received.Add("power");
		m_Composition = () => m_Received.Add("composition");
	}

	private List<string> SendAll()
	{
		// The list is cleared first and then copied out, so each call reports only its own sends,
		// and a list it returned does not change on later calls.
		m_Received.Clear();
		EventManagerStandIn.Send(m_Manager, EventManagerStandIn.DisplayChange);
		EventManagerStandIn.Send(m_Manager, EventManagerStandIn.DeviceChange, _CUI_EVENTS.CUI_EVENT_HOTPLUG | _CUI_EVENTS.CUI_EVENT_DOCK, _DEVICE_STATUS.REMOVED);
		EventManagerStandIn.Send(m_Manager, EventManagerStandIn.PowerChange);
		EventManagerStandIn.Send(m_Manager, EventManagerStandIn.DWMCompositionChange);
		return new List<string>(m_Received);
	}

	private void AddAll()
	{
		m_Events.InitiateDisplayChange += m_Display;
		m_Events.InitiateDeviceChange += m_Device;
		m_Events.InitiatePowerChange += m_Power;
		m_Events.InitiateDWMCompositionChange += m_Composition;
	}

	[Fact]
	public void EachNoticeReachesItsOwnHandlerOnly()
	{
		AddAll();
		Assert.Equal(new[] { "display", "device 20 REMOVED", "power", "composition" }, SendAll());
	}

	[Fact]
	public void RemovingAHandlerStopsOnlyItsNotices()
	{
		AddAll();
		m_Events.InitiatePowerChange -= m_Power;
		m_Events.InitiateDWMCompositionChange -= m_Composition;
		Assert.Equal(new[] { "display", "device 20 REMOVED" }, SendAll());
		m_Events.InitiateDisplayChange -= m_Display;
		m_Events.InitiateDeviceChange -= m_Device;
		Assert.Empty(SendAll());
		Assert.Equal(0, EventManagerStandIn.SinkCount(m_Manager));
	}

	[Fact]
	public void HandlerAddedTwiceNeedsTwoRemoves()
	{
		m_Events.InitiatePowerChange += m_Power;
		// Adding the same delegate twice gives two calls for each notice, and each removal takes
		// away one of them.
		m_Events.InitiatePowerChange += m_Power;
		Assert.Equal(new[] { "power", "power" }, SendAll());
		m_Events.InitiatePowerChange -= m_Power;
		Assert.Equal(new[] { "power" }, SendAll());
		m_Events.InitiatePowerChange -= m_Power;
		Assert.Empty(SendAll());
	}

	[Fact]
	public void RemoveBeforeAnyAddOrOfAHandlerNeverAddedIsIgnored()
	{
		m_Events.InitiateDisplayChange -= m_Display;
		m_Events.InitiateDisplayChange += m_Display;
		// A new lambda equals no subscribed delegate, so this removal changes nothing.
		m_Events.InitiateDisplayChange -= () => m_Received.Add("never added");
		m_Events.InitiatePowerChange -= m_Power;
		Assert.Equal(new[] { "display" }, SendAll());
		Assert.Equal(1, EventManagerStandIn.SinkCount(m_Manager));
	}

	[Fact]
	public void LastRemoveReleasesTheConnectionPointAndTheNextAddFindsItAgain()
	{
		m_Events.InitiateDisplayChange += m_Display;
		// More than 1 means the provider holds the connection point while a handler is added.
		// After the last removal the count drops back to 1, and a later add still subscribes.
		Assert.True(EventManagerStandIn.PointReferences(m_Manager) > 1);
		m_Events.InitiateDisplayChange -= m_Display;
		Assert.Equal(1, EventManagerStandIn.PointReferences(m_Manager));
		m_Events.InitiateDeviceChange += m_Device;
		m_Events.InitiateDeviceChange -= m_Device;
		Assert.Equal(1, EventManagerStandIn.PointReferences(m_Manager));
		m_Events.InitiatePowerChange += m_Power;
		m_Events.InitiatePowerChange -= m_Power;
		Assert.Equal(1, EventManagerStandIn.PointReferences(m_Manager));
		m_Events.InitiateDWMCompositionChange += m_Composition;
		m_Events.InitiateDWMCompositionChange -= m_Composition;
		Assert.Equal(1, EventManagerStandIn.PointReferences(m_Manager));
		m_Events.InitiateDWMCompositionChange += m_Composition;
		Assert.Equal(new[] { "composition" }, SendAll());
	}

	[Fact]
	public void DisposeUnadvisesEverySinkAndReleasesTheConnectionPoint()
	{
		AddAll();
		((System.IDisposable)m_Events).Dispose();
		Assert.Empty(SendAll());
		Assert.Equal(0, EventManagerStandIn.SinkCount(m_Manager));
		Assert.Equal(1, EventManagerStandIn.PointReferences(m_Manager));
	}
}
