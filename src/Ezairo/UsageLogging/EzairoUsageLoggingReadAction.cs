namespace TorreVik.Eulear.EulearApi.Ezairo.UsageLogging
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using TorreVik.Eulear.EulearApi.PropertyItems;

    using static TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework.StandardPropertyItemIds;
    using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.UsageLogging;
    using static TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.UsageLogging.UsageLoggingPropertyItemIds;
    using static TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.UsageLogging.UsageLoggingReadActionIds;

    /// <summary>
    /// Implements Usage Logging read functionality.
    /// </summary>
    internal class EzairoUsageLoggingReadAction : EulearAction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EzairoUsageLoggingReadAction"/> class.
        /// </summary>
        /// <param name="numPrograms">The number of programs.</param>
        /// <param name="loggingPeriodMinutes">The logging period minutes.</param>
        public EzairoUsageLoggingReadAction(int numPrograms, int loggingPeriodMinutes)
        {
            this.NumPrograms = numPrograms;
            this.LoggingPeriodMinutes = loggingPeriodMinutes;
        }

        /// <summary>
        /// Gets the number of programs.
        /// </summary>
        public int NumPrograms { get; private set; }

        /// <summary>
        /// Gets the logging period minutes.
        /// </summary>
        public int LoggingPeriodMinutes { get; private set; }

        /// <summary>
        /// Usage Logging read action.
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

            var words = 3 + this.NumPrograms;
            
            // The number of words read is 3 header words plus one per program. A short or long
            // reply is rejected below before any property is touched.
            var usageLogging = eulearActionParams.ConnectionAgent.ReadData(0x801202, words).ToList();
            if (usageLogging.Count != words)
            {
                throw new ArgumentException("Invalid data acquired");
            }

            var usageLoggingModule = eulearActionParams.DeviceToActOn.Properties[LoggingModules][UsageLoggingModule];
            this.SetIntoProperties(usageLoggingModule, usageLogging);

            return EmptyActionResult;
        }

        /// <summary>
        /// Creates the definition for this Action.
        /// </summary>
        /// <returns>Newly created Action definition.</returns>
        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(UsageLoggingReadActionIds.Action);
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
        /// Gets the tags.
        /// </summary>
        /// <returns>Tags.</returns>
        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        /// <summary>
        /// Sets the into properties.
        /// </summary>
        /// <param name="usageLoggingModule">The usage logging module.</param>
        /// <param name="readValues">The read values.</param>
        private void SetIntoProperties(PropertyItem usageLoggingModule, IEnumerable<long> readValues)
        {
            var usageLogging = readValues.ToList();

            var enabled = usageLoggingModule[Enabled];
            var totalTime = usageLoggingModule[TotalTime_mins];
            var activationCount = usageLoggingModule[ActivationCount];
            var programTimes = usageLoggingModule[ProgramTimes_mins];

            // The enabled flag is set from any non-zero value in word 0.
            enabled.SetBool(usageLogging[0] != 0);
            // When logging is disabled, the time, count and program properties keep their previous
            // values.
            if (!enabled.AsBool())
            {
                return;
            }

            // The device stores times as counts of logging periods. For example, 30 periods with a
            // 10-minute period gives 300 minutes.
            totalTime.SetDecimal((decimal)(usageLogging[1] * this.LoggingPeriodMinutes));
            activationCount.SetDecimal(usageLogging[2]);

            for (var program = 0; program < this.NumPrograms; program++)
            {
                // Program N is read from word 3 + N, matching the layout in the comment above.
                programTimes[program.ToString()].SetDecimal((decimal)(usageLogging[3 + program] * this.LoggingPeriodMinutes));
            }
        }
    }
}
