/*
 * Enables usage logging only for firmware that has module 13 with a version passing `IsWithin(1,
 * 1)`. When the firmware supports it, the definition consumes that module number, builds the
 * property group (enabled flag, total time, activation count and one time per program) and creates
 * a read action and a write action. When it doesn't, every public method except `GetTags` returns
 * an empty result. The program keys built here are the keys the read and write actions look up, so
 * the two sides must stay in step.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.UsageLogging
{
    using System.Collections.Generic;
    using System.Linq;

    using TorreVik.Eulear.EulearApi.PropertyItems;
    using TorreVik.Eulear.Utilities;

    using static TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework.StandardPropertyItemIds;
    using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.UsageLogging;
    using static TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.UsageLogging.UsageLoggingPropertyItemIds;

    /// <summary>
    /// Ezairo Usage Logging ModuleDefinition.
    /// </summary>
    internal class EzairoUsageLoggingModuleDefinition : BaseModuleDefinitionImpl
    {
        /// <summary>
        /// Used both to look the module up in the firmware info and as the single module number
        /// reported as consumed.
        /// </summary>
        private const int EzairoUsageLoggingModuleNumber = 13; /* Usage Logging Module */

        /// <summary>
        /// Gets the consumed module numbers.
        /// </summary>
        /// <param name="firmwareInfo">Firmware information.</param>
        /// <returns>Consumed module numbers.</returns>
        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            if (!UsageLoggingSupported(firmwareInfo))
            {
                return NoModulesConsumed;
            }

            IEnumerable<int> consumedModuleNumbers = new int[]
            {
                EzairoUsageLoggingModuleNumber,
            };

            return consumedModuleNumbers;
        }

        /// <summary>
        /// Creates the properties.
        /// </summary>
        /// <param name="moduleDefinitionParams">Module Definition Params.</param>
        /// <returns>Property Group.</returns>
        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            var firmwareInfo = moduleDefinitionParams.FirmwareInfo;
            if (!UsageLoggingSupported(firmwareInfo))
            {
                return NoProperties;
            }

            // Enabled defaults to False. The read action fills total time, count and program times
            // only when the device word reports enabled, so otherwise those items keep their
            // previous values.
            var enabled = new ChoicePropertyItem(
                UsageLoggingPropertyItemIds.Enabled,
                PropertyItems.Choices.BooleanChoice.AllChoices.Cast<PropertyItems.Choices.Choice>(),
                PropertyItems.Choices.BooleanChoice.False);
            var totalTime = new NumericPropertyItem(UsageLoggingPropertyItemIds.TotalTime_mins);
            var activationCount = new NumericPropertyItem(UsageLoggingPropertyItemIds.ActivationCount);
            // The program count comes from the firmware, so the number of child items matches what
            // the read action fetches (3 + NumPrograms words).
            var programTimes = this.CreateProgramTimesGroup(firmwareInfo.NumPrograms);

            var usageLoggingProperties = new PropertyItem[]
            {
                enabled,
                totalTime,
                activationCount,
                programTimes,
            };

            return new PropertyGroup(UsageLoggingModule, usageLoggingProperties);
        }

        /// <summary>
        /// Creates the actions.
        /// </summary>
        /// <param name="moduleDefinitionParams">Module Definition Params.</param>
        /// <returns>Actions to be created.</returns>
        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            // Starts empty so unsupported firmware yields an empty list rather than null.
            var actions = new List<EulearAction>();

            var firmwareInfo = moduleDefinitionParams.FirmwareInfo;
            if (UsageLoggingSupported(firmwareInfo))
            {
                var numPrograms = firmwareInfo.NumPrograms;
                var loggingPeriodMinutes = firmwareInfo.LoggingPeriodMinutes;

                // Both actions get the same program count and logging period. The read action
                // multiplies stored counts by the period, and the write action divides minutes by
                // it; with a period of 5, a stored 12 reads back as 60 minutes.
                actions.Add(new EzairoUsageLoggingReadAction(numPrograms, loggingPeriodMinutes));
                actions.Add(new EzairoUsageLoggingWriteAction(numPrograms, loggingPeriodMinutes));
            }

            return actions;
        }

        /// <summary>
        /// Gets the tags.
        /// </summary>
        /// <returns>Tags.</returns>
        public override IEnumerable<string> GetTags()
        {
            return new string[]
            {
                StandardTags.LoggingModule,
            };
        }

        /// <summary>
        /// Determines whether usage logging is supported by the specified firmware.
        /// </summary>
        /// <param name="firmwareInfo">The firmware information.</param>
        /// <returns>True if usage logging is supported; false otherwise.</returns>
        private static bool UsageLoggingSupported(FirmwareInfo firmwareInfo)
        {
            var firmwareModuleInfo = firmwareInfo.GetModuleInfoIfExistsFor(EzairoUsageLoggingModuleNumber);
            // GetModuleInfoIfExistsFor returns null when the firmware lacks module 13, which makes
            // logging unsupported.
            return firmwareModuleInfo != null && firmwareModuleInfo.ModuleVersion.IsWithin(1, 1);
        }

        /// <summary>
        /// Create the Program times group.
        /// </summary>
        /// <param name="numPrograms">The number of programs.</param>
        /// <returns>Program times Property Group.</returns>
        private PropertyGroup CreateProgramTimesGroup(int numPrograms)
        {
            var programTimes = new List<PropertyItem>();

            // A program count of zero or less leaves the group with no children.
            for (int nProgramIndex = 0; nProgramIndex < numPrograms; nProgramIndex++)
            {
                // Keys are the plain index strings "0", "1", … The actions find each item with
                // program.ToString(), so changing this format breaks both of them.
                programTimes.Add(new NumericPropertyItem(nProgramIndex.ToString()));
            }

            return new PropertyGroup(ProgramTimes_mins, programTimes);
        }
    }
}
