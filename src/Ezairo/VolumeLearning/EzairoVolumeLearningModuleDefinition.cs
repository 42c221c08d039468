/*
 * Describes the volume-learning logging module to the framework. Every override that takes
 * firmware info first checks that the firmware reports module 0x3f under the Logging tag with a
 * version passing IsWithin(1, 1). If it does not, the override returns the base class's empty
 * results. When supported, it claims module 0x3f and builds an Enabled flag plus one property
 * group per program. It also creates a read action and a write action that walk those same groups
 * by program number.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using VolumeLearningPropertyItemIds = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VolumeLearning.VolumeLearningPropertyItemIds;

namespace TorreVik.Eulear.EulearApi.Ezairo.VolumeLearning
{
    internal class EzairoVolumeLearningModuleDefinition : BaseModuleDefinitionImpl
    {
        /// <summary>
        /// Used both to look the module up in the firmware info and as the module number reported
        /// as consumed.
        /// </summary>
        private const int EzairoVolumeLearningModuleNumber = 0x3f;

        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            if (! IsVolumeLearningSupported(firmwareInfo))
            {
                return NoModulesConsumed;
            }

            IEnumerable<int> consumedModules = new[] { EzairoVolumeLearningModuleNumber };
            return consumedModules;
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            FirmwareInfo firmwareInfo = moduleDefinitionParams.FirmwareInfo;

            if (! IsVolumeLearningSupported(firmwareInfo))
            {
                return NoProperties;
            }

            // Programs is nested under the module group, and the read and write actions index it
            // through Programs and then the program number as a string.
            PropertyGroup programGroups = new PropertyGroup(VolumeLearningPropertyItemIds.Programs, CreateVolumeLearningProgramGroups(firmwareInfo.NumPrograms));
            PropertyItem[] moduleSubItems =
            {
                new ChoicePropertyItem(VolumeLearningPropertyItemIds.Enabled, BooleanChoice.AllChoices.Cast<Choice>(), BooleanChoice.False),
                programGroups
            };
            PropertyGroup modulePropertyItem = new PropertyGroup(VolumeLearningPropertyItemIds.VolumeLearningModule, moduleSubItems);
            return modulePropertyItem;
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            FirmwareInfo firmwareInfo = moduleDefinitionParams.FirmwareInfo;

            if (! IsVolumeLearningSupported(firmwareInfo))
            {
                return NoActions;
            }

            int numPrograms = firmwareInfo.NumPrograms;
            int loggingPeriodMinutes = firmwareInfo.LoggingPeriodMinutes;

            // Both actions get the same program count and logging period, so they visit the same
            // program groups and convert time constants with the same period.
            return new EulearAction[]
            {
                new EzairoVolumeLearningReadAction(numPrograms, loggingPeriodMinutes),
                new EzairoVolumeLearningWriteAction(numPrograms, loggingPeriodMinutes)
            };
        }

        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            // Returns no calibration ids, whatever the firmware.
            return NoCalibrationIdsRequired;
        }

        public override IEnumerable<string> GetTags()
        {
            // Returns the LoggingModule tag unconditionally, even for firmware without the module.
            return new[] { StandardTags.LoggingModule };
        }

        private static IEnumerable<PropertyItem> CreateVolumeLearningProgramGroups(int numPrograms)
        {
            List<PropertyItem> programGroups = new List<PropertyItem>();

            // Groups are keyed "0", "1", and so on. A program count of zero leaves Programs empty.
            for (int programNumber = 0; programNumber < numPrograms; ++programNumber)
            {
                // The defaults are a 2160-minute time constant, 100 percent for both limits and 0
                // dB learned volume. All of them fall inside the ranges the write action checks.
                PropertyItem[] programSubItems =
                {
                    new NumericPropertyItem(VolumeLearningPropertyItemIds.TimeConstant_mins) { Value = 2160 },
                    new NumericPropertyItem(VolumeLearningPropertyItemIds.PercentOfMinimumVolume) { Value= 100 },
                    new NumericPropertyItem(VolumeLearningPropertyItemIds.PercentOfMaximumVolume) { Value = 100 },
                    new NumericPropertyItem(VolumeLearningPropertyItemIds.LearnedVolume_dB) { Value = 0 }
                };

                programGroups.Add(new PropertyGroup(programNumber.ToString(), programSubItems));
            }

            return programGroups;
        }

        private static bool IsVolumeLearningSupported(FirmwareInfo firmwareInfo)
        {
            // A null result means the firmware has no such logging module, which counts as
            // unsupported.
            FirmwareModuleInfo volumeLearningModuleInfo = firmwareInfo.GetModuleInfoIfExistsFor(EzairoVolumeLearningModuleNumber, ModuleTags.Logging);
            return volumeLearningModuleInfo != null && volumeLearningModuleInfo.ModuleVersion.IsWithin(1, 1);
        }
    }
}
