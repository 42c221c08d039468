/*
 * Builds the numeric read or write command for a tune-alert event. It ORs a fixed base command
 * with the event id shifted into bits 11–14.
 */
namespace TorreVik.Eulear.EulearApi.Wolverine.TuneAlerts
{
	internal class WolverineTuneAlertsCommandCalculator
	{
		private const int BaseReadCommand = 0x12F;
		private const int BaseWriteCommand = 0x52F;
		private const int EventIdStartBitPosition = 11;

		public static long GetReadCommandForEventId(int eventId)
		{
			return CalculateCommandForEventId(BaseReadCommand, eventId);
		}

		public static long GetWriteCommandForEventId(int eventId)
		{
			return CalculateCommandForEventId(BaseWriteCommand, eventId);
		}

		private static long CalculateCommandForEventId(int baseCommand, int eventId)
		{
			// Only the low four bits of eventId are kept. For example, id 5 gives 5 << 11 =
			// 0x2800, and the read command is 0x12F | 0x2800 = 0x292F. Id 17 is masked to 1, so it
			// collides with id 1.
			return baseCommand | ((eventId & 0b1111) << EventIdStartBitPosition);
		}
	}
}
