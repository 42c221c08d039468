namespace TorreVik.Eulear.EulearApi.Ezairo.TuneAlerts
{
    using System;

    /// <summary>
    /// Calculates Ezairo TuneAlerts commands to be used for interfacing with the instrument in the correct location path.
    /// </summary>
    internal static class EzairoTuneAlertsCommandCalculator
    {
        private const int BaseReadCommand = 0x8002F2;
        private const int BaseWriteCommand = 0x8012F2;

        /// <summary>
        /// The event id occupies bits 13 to 17, which is 5 bits, so ids 0 to 31 fit. The block
        /// number begins at bit 18.
        /// </summary>
        private const int EventIdStartBitPosition = 13;
        private const int BlockNumberStartBitPosition = 18;

        /// <summary>
        /// Gets the read command to be used for the specified event id.
        /// </summary>
        /// <param name="eventId">Event Id.</param>
        /// <returns>Tune Alerts Read command.</returns>
        public static int GetReadCommandForEventId(int eventId)
        {
            return CalculateCommandForEventId(BaseReadCommand, eventId);
        }

        /// <summary>
        /// Gets the read configuration command.
        /// </summary>
        /// <returns>Read configuration command.</returns>
        public static int GetReadConfigurationCommand()
        {
            return 0xf802f2;
        }

        /// <summary>
        /// Gets the write command to be used for the specified event id.
        /// </summary>
        /// <param name="eventId">Event Id.</param>
        /// <returns>Tune Alerts Write command.</returns>
        public static int GetWriteCommandForEventId(int eventId)
        {
            return CalculateCommandForEventId(BaseWriteCommand, eventId);
        }

        /// <summary>
        /// Gets the write configuration command.
        /// </summary>
        /// <returns>Write configuration command.</returns>
        public static int GetWriteConfigurationCommand()
        {
            return 0xfc02f2;
        }

        /// <summary>
        /// Gets the Play command to be used for the given event id.
        /// </summary>
        /// <param name="eventId">Event Id.</param>
        /// <returns>Play command.</returns>
        public static int GetPlayCommandForEventId(int eventId)
        {
            // Setting bits 18 to 22 on the write command selects play. For example, for event 0
            // this gives 0x8012F2 | 0x7C0000 = 0xFC12F2.
            return GetWriteCommandForEventId(eventId) | 0x7c0000;
        }

        /// <summary>
        /// Calculates a TuneAlerts command by adding the event Id to the specified base command.
        /// </summary>
        /// <param name="baseCommand">Base read/write command.</param>
        /// <param name="eventId">Event Id.</param>
        /// <returns>Completed command for the TuneAlert/TuneAlert block.</returns>
        private static int CalculateCommandForEventId(int baseCommand, int eventId)
        {
            // Ids outside 0 to 31 would overflow into the block-number bits, so they are rejected.
            if (eventId < 0 || eventId > 31)
            {
                throw new InvalidOperationException($"Cannot generate TuneAlerts command. Event Id '{eventId}' is not between 0 and 31");
            }

            // The id is ORed into the base command. For example, event 3 gives 3 << 13 = 0x6000,
            // so the read command becomes 0x8062F2.
            return baseCommand | (eventId << EventIdStartBitPosition);
        }
    }
}
