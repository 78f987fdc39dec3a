/*
 * Status values the source passes with a device-change notification; NONE is zero.
 */
namespace igfxEMLib
{
	public enum _DEVICE_STATUS
	{
		NONE = 0,
		ARRIVAL = 32768,
		REMOVED = 32772
	}
}
