/*
 * Reads the WDRC acclimatisation logging settings from the device's logging module properties and
 * combines them with the logging period given at construction. It builds a submit command from
 * these values, validates it, and sends its data as one command over the connection agent. No
 * property items are returned. The logging period is the only state the instance holds.
 */
using System.Collections.Generic;

using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.WDRCAcclimatisation
{
    /// <summary>
    /// The action that sends out the logging submit data to configure logging, and then set logging to enabled.
    /// </summary>
    internal class EzairoWdrcAcclimatisationLoggingWriteAction : EulearAction
    {
        /// <summary>
        /// The period is stored in minutes and converted to seconds only when the command is built.
        /// </summary>
        public EzairoWdrcAcclimatisationLoggingWriteAction(int loggingPeriodMinutes)
        {
            LoggingPeriodMinutes = loggingPeriodMinutes;
        }

        /// <summary>
        /// The WDRC acclimatisation logging period, in minutes. This gets supplied by a higher-level action (collection of
        /// actions).
        /// </summary>
        public int LoggingPeriodMinutes { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var connectionAgent = eulearActionParams.ConnectionAgent;

            var command = GetSubmitCommandData(eulearActionParams);

            // The command data goes through PadOrTruncate(16, 0L) before it is sent.
            connectionAgent.SendData(command.CommandId, command.Data.PadOrTruncate(16, 0L));

            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            var result = new PropertyGroup(
                PropertyItemIds.WDRCAcclimatisation.WdrcAcclimatisationLoggingWriteActionIds.Action);

            return result;
        }
        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }

        private CommandData GetSubmitCommandData(EulearActionParams eulearActionParams)
        {
            // The module is found through the standard LoggingModules group, so that group must
            // already exist on the device's properties.
            var wdrcAcclimatisationLoggingModule = eulearActionParams.DeviceToActOn.Properties[
                PropertyItemIds.Framework.StandardPropertyItemIds.LoggingModules][
                PropertyItemIds.WDRCAcclimatisation.WdrcAcclimatisationLoggingPropertyItemIds.
                    WdrcAcclimatisationLoggingModule];

            bool loggingEnabled = wdrcAcclimatisationLoggingModule[PropertyItemIds.WDRCAcclimatisation.
                WdrcAcclimatisationLoggingPropertyItemIds.Enabled].AsBool();
            // The decimal-to-int cast truncates toward zero, so an adaption time of 90.7 becomes
            // 90.
            int adaptionTimeSeconds = (int)wdrcAcclimatisationLoggingModule[PropertyItemIds.WDRCAcclimatisation.
                WdrcAcclimatisationLoggingPropertyItemIds.AdaptionTime_s].GetDecimal();
            int currentPercentLevel = (int)wdrcAcclimatisationLoggingModule[PropertyItemIds.WDRCAcclimatisation.
                WdrcAcclimatisationLoggingPropertyItemIds.CurrentPercentLevel].GetDecimal();

            // The period is converted from minutes to seconds here, so 15 minutes becomes 900.
            var command = new EzairoWdrcAcclimatisationLoggingSubmitCommand(
                loggingEnabled,
                LoggingPeriodMinutes * 60,
                adaptionTimeSeconds,
                currentPercentLevel);

            // Any exception from Validate leaves DoAction before SendData is reached, so nothing
            // is sent.
            command.Validate();

            return command.GetSubmitCommandData();
        }
    }
}
