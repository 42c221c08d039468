namespace TorreVik.Eulear.EulearApi.Ezairo.UsageLogging
{
    using System.Collections.Generic;
    using System.Linq;

    using TorreVik.Eulear.EulearApi.PropertyItems;
    using TorreVik.Eulear.Utilities;

    using static TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework.StandardPropertyItemIds;
    using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.UsageLogging;
    using static TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.UsageLogging.UsageLoggingPropertyItemIds;
    using static TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.UsageLogging.UsageLoggingWriteActionIds;

    /// <summary>
    /// Implements Usage Logging write functionality.
    /// </summary>
    internal class EzairoUsageLoggingWriteAction : EulearAction
    {
        private const int WriteUsageLoggingCommandId = 0x800202;

        /// <summary>
        /// Initializes a new instance of the <see cref="EzairoUsageLoggingWriteAction" /> class.
        /// </summary>
        /// <param name="numPrograms">The number of programs.</param>
        /// <param name="loggingPeriodMinutes">The logging period minutes.</param>
        public EzairoUsageLoggingWriteAction(int numPrograms, int loggingPeriodMinutes)
        {
            this.NumPrograms = numPrograms;
            this.LoggingPeriodMinutes = loggingPeriodMinutes;
        }

        /// <summary>
        /// Gets the number of programs.
        /// </summary>
        /// <value>
        /// The number of programs.
        /// </value>
        public int NumPrograms { get; private set; }

        /// <summary>
        /// Gets the logging period minutes.
        /// </summary>
        public int LoggingPeriodMinutes { get; private set; }

        /// <summary>
        /// Usage Logging write action.
        /// </summary>
        /// <param name="eulearActionParams">Action information.</param>
        /// <returns>Resulting Property Items from this Action.</returns>
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            /* Usage Logging
             * - 01 : bit 0 = Enabled,
             * - 02 : Total Time (minutes)
             * - 03 : Count
             * - 04 : Time in Program 0 (minutes)
             * 
             * - N  : Time In Program N (minutes)
             */

            var connectionAgent = eulearActionParams.ConnectionAgent;

            var usageLoggingModule = eulearActionParams.DeviceToActOn.Properties[LoggingModules][UsageLoggingModule];
            var usageLogging = this.CalculateSubmitWords(usageLoggingModule);

            // The command always carries 16 words. Unused words are zero, and with more than 13
            // programs the trailing program words would be cut off.
            connectionAgent.SendData(WriteUsageLoggingCommandId, usageLogging.PadOrTruncate(16, 0));
            return EmptyActionResult;
        }

        /// <summary>
        /// Creates the definition for this Action.
        /// </summary>
        /// <returns>Newly created Action definition.</returns>
        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(UsageLoggingWriteActionIds.Action);
        }

        /// <summary>
        /// Gets the tags.
        /// </summary>
        /// <returns>Tags.</returns>
        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        /// <summary>
        /// Gets a value indicating whether or not method is public.
        /// </summary>
        /// <returns>True if method is public; false otherwise.</returns>
        public override bool IsPublic()
        {
            return true;
        }

        /// <summary>
        /// Calculates the submit words.
        /// </summary>
        /// <param name="usageLoggingModule">The usage logging module.</param>
        /// <returns>Submit words.</returns>
        private IEnumerable<long> CalculateSubmitWords(PropertyItem usageLoggingModule)
        {
            var enabled = usageLoggingModule[Enabled].AsBool();
            var totalTime = (int)usageLoggingModule[TotalTime_mins].GetDecimal();
            var count = (int)usageLoggingModule[ActivationCount].GetDecimal();
            var programTimes = usageLoggingModule[ProgramTimes_mins];

            // Minutes are converted back to period counts using integer division, so remainders
            // are lost. For example, 305 minutes with a 10-minute period becomes 30, and reads
            // back as 300.
            var usageLoggingWords = new List<long> { enabled ? 1 : 0, totalTime / this.LoggingPeriodMinutes, count };
            for (int program = 0; program < this.NumPrograms; program++)
            {
                // Each program time is cast to int before dividing, so any fractional minutes are
                // dropped.
                var loggingTime = (int)programTimes[program.ToString()].GetDecimal();
                usageLoggingWords.Add(loggingTime / this.LoggingPeriodMinutes);
            }

            return usageLoggingWords;
        }
    }
}
