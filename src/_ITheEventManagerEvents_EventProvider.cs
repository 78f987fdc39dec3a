/*
 * Turns .NET event subscriptions into COM connection-point advises on a source object. Each add
 * creates its own _ITheEventManagerEvents_SinkHelper with only that event's delegate set, advises
 * it on the connection point that Init finds lazily, and keeps it with its cookie in one list
 * shared by all four events. Each remove unadvises and drops the first sink whose delegate for
 * that event equals the handler. The connection point and list exist only while a sink is advised:
 * the remove that empties the list, or Dispose, releases the point and nulls both, and the next
 * add starts over. All of these methods lock this instance.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;

namespace igfxEMLib
{
	internal sealed class _ITheEventManagerEvents_EventProvider : _ITheEventManagerEvents_Event, IDisposable
	{
		/// <summary>
		/// Source object given to the constructor; kept for the provider's whole life so Init can
		/// find the connection point again after a release.
		/// </summary>
		private IConnectionPointContainer m_ConnectionPointContainer;

		/// <summary>
		/// Sinks currently advised, in add order, for all four events together; null until the
		/// first add and again after the last remove or Dispose.
		/// </summary>
		private ArrayList m_aEventSinkHelpers;

		/// <summary>
		/// Null means no sink is advised; each add method tests it to decide whether Init must run
		/// first.
		/// </summary>
		private IConnectionPoint m_ConnectionPoint;

		/// <summary>
		/// Runs on the first add, under the lock. It finds the connection point for
		/// _ITheEventManagerEvents and starts an empty sink list.
		/// </summary>
		private void Init()
		{
			Guid riid = typeof(_ITheEventManagerEvents).GUID;
			m_ConnectionPointContainer.FindConnectionPoint(ref riid, out m_ConnectionPoint);
			m_aEventSinkHelpers = new ArrayList();
		}

		public void add_InitiateDisplayChange(_ITheEventManagerEvents_InitiateDisplayChangeEventHandler value)
		{
			// The lock on this instance serializes adds, removes and Dispose, which share the list
			// and the connection point.
			Monitor.Enter(this);
			try
			{
				if (m_ConnectionPoint == null)
				{
					this.Init();
				}
				// One sink per handler: the same handler added twice gets two sinks, two advises
				// and two cookies.
				_ITheEventManagerEvents_SinkHelper iTheEventManagerEvents_SinkHelper = new _ITheEventManagerEvents_SinkHelper();
				int cookie;
				// Advise hands the sink to the COM source and returns the cookie that Unadvise
				// later needs; if it throws, the sink never reaches the list. The delegate is set
				// only after it, and the sink's null check makes a call arriving in between do
				// nothing.
				this.m_ConnectionPoint.Advise(iTheEventManagerEvents_SinkHelper, out cookie);
				iTheEventManagerEvents_SinkHelper.m_dwCookie = cookie;
				iTheEventManagerEvents_SinkHelper.m_InitiateDisplayChangeDelegate = value;
				this.m_aEventSinkHelpers.Add(iTheEventManagerEvents_SinkHelper);
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		public void remove_InitiateDisplayChange(_ITheEventManagerEvents_InitiateDisplayChangeEventHandler value)
		{
			// Only the first sink whose display delegate equals value is removed and unadvised; a
			// handler added twice needs two removes, and an unknown handler or a remove before any
			// add does nothing.
			Monitor.Enter(this);
			try
			{
				if (m_aEventSinkHelpers != null)
				{
					int count = m_aEventSinkHelpers.Count;
					int index = 0;
					if (0 < count)
					{
						while (true)
						{
							_ITheEventManagerEvents_SinkHelper iTheEventManagerEvents_SinkHelper = (_ITheEventManagerEvents_SinkHelper)m_aEventSinkHelpers[index];
							// Delegate Equals compares target and method, so a new delegate built
							// from the same method and object matches. Sinks for other events have
							// this field null and are skipped.
							if (iTheEventManagerEvents_SinkHelper.m_InitiateDisplayChangeDelegate != null && iTheEventManagerEvents_SinkHelper.m_InitiateDisplayChangeDelegate.Equals(value))
							{
								this.m_aEventSinkHelpers.RemoveAt(index);
								this.m_ConnectionPoint.Unadvise(iTheEventManagerEvents_SinkHelper.m_dwCookie);
								// count was read before RemoveAt, so count <= 1 means the list is
								// now empty. Example: sinks [display A, power P]; removing A sees
								// count 2, so the connection point stays for P.
								if (count <= 1)
								{
									Marshal.ReleaseComObject(this.m_ConnectionPoint);
									this.m_ConnectionPoint = null;
									this.m_aEventSinkHelpers = null;
								}
							}
							else
							{
								// No match: step to the next sink, and leave the loop once all
								// count sinks were checked.
								index++;
								if (index >= count)
								{
									break;
								}
								continue;
							}
							break;
						}
					}
				}
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Same as the display add, but fills only the device-change delegate.
		/// </summary>
		public void add_InitiateDeviceChange(_ITheEventManagerEvents_InitiateDeviceChangeEventHandler value)
		{
			Monitor.Enter(this);
			try
			{
				if (m_ConnectionPoint == null)
				{
					this.Init();
				}
				_ITheEventManagerEvents_SinkHelper iTheEventManagerEvents_SinkHelper = new _ITheEventManagerEvents_SinkHelper();
				int cookie;
				this.m_ConnectionPoint.Advise(iTheEventManagerEvents_SinkHelper, out cookie);
				iTheEventManagerEvents_SinkHelper.m_dwCookie = cookie;
				iTheEventManagerEvents_SinkHelper.m_InitiateDeviceChangeDelegate = value;
				this.m_aEventSinkHelpers.Add(iTheEventManagerEvents_SinkHelper);
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Same search and release rule as the display remove, matching on the device-change
		/// delegate.
		/// </summary>
		public void remove_InitiateDeviceChange(_ITheEventManagerEvents_InitiateDeviceChangeEventHandler value)
		{
			Monitor.Enter(this);
			try
			{
				if (m_aEventSinkHelpers != null)
				{
					int count = m_aEventSinkHelpers.Count;
					int index = 0;
					if (0 < count)
					{
						while (true)
						{
							_ITheEventManagerEvents_SinkHelper iTheEventManagerEvents_SinkHelper = (_ITheEventManagerEvents_SinkHelper)m_aEventSinkHelpers[index];
							if (iTheEventManagerEvents_SinkHelper.m_InitiateDeviceChangeDelegate != null && iTheEventManagerEvents_SinkHelper.m_InitiateDeviceChangeDelegate.Equals(value))
							{
								this.m_aEventSinkHelpers.RemoveAt(index);
								this.m_ConnectionPoint.Unadvise(iTheEventManagerEvents_SinkHelper.m_dwCookie);
								if (count <= 1)
								{
									Marshal.ReleaseComObject(this.m_ConnectionPoint);
									this.m_ConnectionPoint = null;
									this.m_aEventSinkHelpers = null;
								}
							}
							else
							{
								index++;
								if (index >= count)
								{
									break;
								}
								continue;
							}
							break;
						}
					}
				}
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Same as the display add, but fills only the power-change delegate.
		/// </summary>
		public void add_InitiatePowerChange(_ITheEventManagerEvents_InitiatePowerChangeEventHandler value)
		{
			Monitor.Enter(this);
			try
			{
				if (m_ConnectionPoint == null)
				{
					this.Init();
				}
				_ITheEventManagerEvents_SinkHelper iTheEventManagerEvents_SinkHelper = new _ITheEventManagerEvents_SinkHelper();
				int cookie;
				this.m_ConnectionPoint.Advise(iTheEventManagerEvents_SinkHelper, out cookie);
				iTheEventManagerEvents_SinkHelper.m_dwCookie = cookie;
				iTheEventManagerEvents_SinkHelper.m_InitiatePowerChangeDelegate = value;
				this.m_aEventSinkHelpers.Add(iTheEventManagerEvents_SinkHelper);
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Same search and release rule as the display remove, matching on the power-change
		/// delegate.
		/// </summary>
		public void remove_InitiatePowerChange(_ITheEventManagerEvents_InitiatePowerChangeEventHandler value)
		{
			Monitor.Enter(this);
			try
			{
				if (m_aEventSinkHelpers != null)
				{
					int count = m_aEventSinkHelpers.Count;
					int index = 0;
					if (0 < count)
					{
						while (true)
						{
							_ITheEventManagerEvents_SinkHelper iTheEventManagerEvents_SinkHelper = (_ITheEventManagerEvents_SinkHelper)m_aEventSinkHelpers[index];
							if (iTheEventManagerEvents_SinkHelper.m_InitiatePowerChangeDelegate != null && iTheEventManagerEvents_SinkHelper.m_InitiatePowerChangeDelegate.Equals(value))
							{
								this.m_aEventSinkHelpers.RemoveAt(index);
								this.m_ConnectionPoint.Unadvise(iTheEventManagerEvents_SinkHelper.m_dwCookie);
								if (count <= 1)
								{
									Marshal.ReleaseComObject(this.m_ConnectionPoint);
									this.m_ConnectionPoint = null;
									this.m_aEventSinkHelpers = null;
								}
							}
							else
							{
								index++;
								if (index >= count)
								{
									break;
								}
								continue;
							}
							break;
						}
					}
				}
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Same as the display add, but fills only the composition-change delegate.
		/// </summary>
		public void add_InitiateDWMCompositionChange(_ITheEventManagerEvents_InitiateDWMCompositionChangeEventHandler value)
		{
			Monitor.Enter(this);
			try
			{
				if (m_ConnectionPoint == null)
				{
					this.Init();
				}
				_ITheEventManagerEvents_SinkHelper iTheEventManagerEvents_SinkHelper = new _ITheEventManagerEvents_SinkHelper();
				int cookie;
				this.m_ConnectionPoint.Advise(iTheEventManagerEvents_SinkHelper, out cookie);
				iTheEventManagerEvents_SinkHelper.m_dwCookie = cookie;
				iTheEventManagerEvents_SinkHelper.m_InitiateDWMCompositionChangeDelegate = value;
				this.m_aEventSinkHelpers.Add(iTheEventManagerEvents_SinkHelper);
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Same search and release rule as the display remove, matching on the composition-change
		/// delegate.
		/// </summary>
		public void remove_InitiateDWMCompositionChange(_ITheEventManagerEvents_InitiateDWMCompositionChangeEventHandler value)
		{
			Monitor.Enter(this);
			try
			{
				if (m_aEventSinkHelpers != null)
				{
					int count = m_aEventSinkHelpers.Count;
					int index = 0;
					if (0 < count)
					{
						while (true)
						{
							_ITheEventManagerEvents_SinkHelper iTheEventManagerEvents_SinkHelper = (_ITheEventManagerEvents_SinkHelper)m_aEventSinkHelpers[index];
							if (iTheEventManagerEvents_SinkHelper.m_InitiateDWMCompositionChangeDelegate != null && iTheEventManagerEvents_SinkHelper.m_InitiateDWMCompositionChangeDelegate.Equals(value))
							{
								this.m_aEventSinkHelpers.RemoveAt(index);
								this.m_ConnectionPoint.Unadvise(iTheEventManagerEvents_SinkHelper.m_dwCookie);
								if (count <= 1)
								{
									Marshal.ReleaseComObject(this.m_ConnectionPoint);
									this.m_ConnectionPoint = null;
									this.m_aEventSinkHelpers = null;
								}
							}
							else
							{
								index++;
								if (index >= count)
								{
									break;
								}
								continue;
							}
							break;
						}
					}
				}
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Explicit implementations of the event interface route += and -= to the public add_ and
		/// remove_ methods above.
		/// </summary>
		event _ITheEventManagerEvents_InitiateDisplayChangeEventHandler _ITheEventManagerEvents_Event.InitiateDisplayChange
		{
			add { add_InitiateDisplayChange(value); }
			remove { remove_InitiateDisplayChange(value); }
		}

		event _ITheEventManagerEvents_InitiateDeviceChangeEventHandler _ITheEventManagerEvents_Event.InitiateDeviceChange
		{
			add { add_InitiateDeviceChange(value); }
			remove { remove_InitiateDeviceChange(value); }
		}

		event _ITheEventManagerEvents_InitiatePowerChangeEventHandler _ITheEventManagerEvents_Event.InitiatePowerChange
		{
			add { add_InitiatePowerChange(value); }
			remove { remove_InitiatePowerChange(value); }
		}

		event _ITheEventManagerEvents_InitiateDWMCompositionChangeEventHandler _ITheEventManagerEvents_Event.InitiateDWMCompositionChange
		{
			add { add_InitiateDWMCompositionChange(value); }
			remove { remove_InitiateDWMCompositionChange(value); }
		}

		/// <summary>
		/// The cast throws InvalidCastException if container is not a connection point container;
		/// nothing is advised until the first add.
		/// </summary>
		public _ITheEventManagerEvents_EventProvider(object container)
		{
			m_ConnectionPointContainer = (IConnectionPointContainer)container;
		}

		/// <summary>
		/// Unadvises every sink still advised and releases the connection point, as the last remove
		/// does, so no handler fires after this.
		/// </summary>
		public void Dispose()
		{
			// Holds the same lock as add and remove, so no add can advise a sink while the list is
			// torn down.
			Monitor.Enter(this);
			try
			{
				// When no sink is advised there is nothing to unadvise, so calling Dispose again
				// does nothing here.
				if (m_ConnectionPoint != null)
				{
					foreach (_ITheEventManagerEvents_SinkHelper iTheEventManagerEvents_SinkHelper in m_aEventSinkHelpers)
					{
						this.m_ConnectionPoint.Unadvise(iTheEventManagerEvents_SinkHelper.m_dwCookie);
					}
					Marshal.ReleaseComObject(this.m_ConnectionPoint);
					this.m_ConnectionPoint = null;
					this.m_aEventSinkHelpers = null;
				}
			}
			finally
			{
				Monitor.Exit(this);
			}
			GC.SuppressFinalize(this);
		}
	}
}
