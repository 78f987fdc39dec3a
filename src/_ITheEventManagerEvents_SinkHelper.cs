/*
 * Receives the source's dispatch calls for one subscription and forwards each to its delegate
 * field. The provider creates one per added handler and sets exactly one delegate plus the cookie
 * from Advise; the other delegates stay null, so calls for those events are dropped.
 */
using System.Runtime.InteropServices;

namespace igfxEMLib
{
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	[ClassInterface(ClassInterfaceType.None)]
	public sealed class _ITheEventManagerEvents_SinkHelper : _ITheEventManagerEvents
	{
		public _ITheEventManagerEvents_InitiateDisplayChangeEventHandler m_InitiateDisplayChangeDelegate;

		public _ITheEventManagerEvents_InitiateDeviceChangeEventHandler m_InitiateDeviceChangeDelegate;

		public _ITheEventManagerEvents_InitiatePowerChangeEventHandler m_InitiatePowerChangeDelegate;

		public _ITheEventManagerEvents_InitiateDWMCompositionChangeEventHandler m_InitiateDWMCompositionChangeDelegate;

		/// <summary>
		/// Cookie from Advise; the provider passes it to Unadvise on remove or Dispose.
		/// </summary>
		public int m_dwCookie;

		public void InitiateDisplayChange()
		{
			// The null check makes a sink subscribed to another event, or whose delegate is not
			// yet set, ignore this call.
			if (m_InitiateDisplayChangeDelegate != null)
			{
				m_InitiateDisplayChangeDelegate();
			}
		}

		public void InitiateDeviceChange(_CUI_EVENTS theEvent, _DEVICE_STATUS theStatus)
		{
			if (m_InitiateDeviceChangeDelegate != null)
			{
				m_InitiateDeviceChangeDelegate(theEvent, theStatus);
			}
		}

		public void InitiatePowerChange()
		{
			if (m_InitiatePowerChangeDelegate != null)
			{
				m_InitiatePowerChangeDelegate();
			}
		}

		public void InitiateDWMCompositionChange()
		{
			if (m_InitiateDWMCompositionChangeDelegate != null)
			{
				m_InitiateDWMCompositionChangeDelegate();
			}
		}

		internal _ITheEventManagerEvents_SinkHelper()
		{
			m_dwCookie = 0;
			m_InitiateDisplayChangeDelegate = null;
			m_InitiateDeviceChangeDelegate = null;
			m_InitiatePowerChangeDelegate = null;
			m_InitiateDWMCompositionChangeDelegate = null;
		}
	}
}
