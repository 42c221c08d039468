/*
 * Describes the calibration module for Ezairo firmware: it picks which calibration items exist,
 * builds a property group with one property item per item, and supplies the read and write actions
 * that move calibration data. The item set depends on the firmware: when a time-domain filter bank
 * definition is present, the single rear-input value (id 2) is replaced by a frequency-dependent
 * rear-input curve plus lower and upper frequency bounds (ids 9 to 11). The firmware is also
 * probed for module 60; when found at the accepted version, that module number is reported as
 * consumed and the write action switches to one that also handles output-bin calibration.
 * Properties and actions derive from the same id lists, so they cover the same items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.Calibration
{
    internal class EzairoCalibrationModuleDefinition : BaseModuleDefinitionImpl
    {
        /// <summary>
        /// Module number probed in the firmware info; its presence at the accepted version adds it
        /// to the consumed modules and selects the output-bin write action.
        /// </summary>
        private const int OutputBinCalibrationModuleNumber = 60;

        /// <summary>
        /// Every descriptor either id list can select, keyed by CalibrationId, and ids 1 to 11
        /// cover both lists. Data types used here must be keys of PropertyItemCreatorByDataType, or
        /// CreateProperties throws.
        /// </summary>
        private static readonly Dictionary<int, CalibrationScheme2PropertyItemDescriptor> AllKnownCalibrationDescriptors = new[]
        {
            new CalibrationScheme2PropertyItemDescriptor(CalibrationScheme2PropertyItemIds.FrontInput_dB, 1, 0, 2, 1),
            new CalibrationScheme2PropertyItemDescriptor(CalibrationScheme2PropertyItemIds.RearInput_dB, 2, 64, 0, 10),
            new CalibrationScheme2PropertyItemDescriptor(CalibrationScheme2PropertyItemIds.Output_dB, 3, 0, 1, 1),
            new CalibrationScheme2PropertyItemDescriptor(CalibrationScheme2PropertyItemIds.MicDelay_us, 4, 64, 0, 10),
            new CalibrationScheme2PropertyItemDescriptor(CalibrationScheme2PropertyItemIds.TelecoilSensitivity_dB, 5, 64, 0, 10),
            new CalibrationScheme2PropertyItemDescriptor(CalibrationScheme2PropertyItemIds.DaiSensitivity_dB, 6, 64, 0, 10),
            new CalibrationScheme2PropertyItemDescriptor(CalibrationScheme2PropertyItemIds.FbcBulkDelay_us, 7, 64, 0, 1),
            new CalibrationScheme2PropertyItemDescriptor(CalibrationScheme2PropertyItemIds.DigitalAudioSensitivity_dB, 8, 64, 0, 1),
            //FrequencyDependent Cals:
            new CalibrationScheme2PropertyItemDescriptor(CalibrationScheme2PropertyItemIds.FrequencyDependentRearInput_dB, 9, 0, 0, 1),
            new CalibrationScheme2PropertyItemDescriptor(CalibrationScheme2PropertyItemIds.CalibrationLowerBound_Hz, 10, 64, 1, 1),
            new CalibrationScheme2PropertyItemDescriptor(CalibrationScheme2PropertyItemIds.CalibrationUpperBound_Hz, 11, 64, 1, 1),
        }.ToDictionary(d => d.CalibrationId);

        /// <summary>
        /// Ids used without frequency-dependent calibration: eight scalar items, including the
        /// single rear-input value, id 2.
        /// </summary>
        private static readonly IEnumerable<int> SingleRearInputCalIds = new[] { 1, 2, 3, 4, 5, 6, 7, 8};
        /// <summary>
        /// Ids used with frequency-dependent calibration: id 2 is dropped and ids 9 to 11 are
        /// added, giving ten items.
        /// </summary>
        private static readonly IEnumerable<int> MultipleValueRearInputCalIds = new[] { 1, 3, 4, 5, 6, 7, 8, 9, 10, 11};

        /// <summary>
        /// Maps a descriptor data type to a factory that takes the property item id: 0 yields a
        /// points item that starts with no points, and 64 yields a numeric item.
        /// </summary>
        private static readonly Dictionary<int, Func<string, PropertyItem>> PropertyItemCreatorByDataType = new Dictionary<int, Func<string, PropertyItem>>
        {
            { 0, pid => new PointsPropertyItem(pid, new Point2D[]{}) }, 
            { 64, pid => new NumericPropertyItem(pid) }
        };

        private static IEnumerable<CalibrationScheme2PropertyItemDescriptor> GetCalibrationDescriptors(bool useFrequencyDependentRearInput)
        {
            // Lazily maps each id to its descriptor in list order; an id missing from
            // AllKnownCalibrationDescriptors would throw KeyNotFoundException when the result is
            // enumerated.
            return (useFrequencyDependentRearInput ? MultipleValueRearInputCalIds : SingleRearInputCalIds).Select(id => AllKnownCalibrationDescriptors[id]);
        }

        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            // Module 1 is always consumed; module 60 is added only when OutputBinCalibrationIn
            // finds it.
            var consumedModuleIds = new List<int> {1};
            if (OutputBinCalibrationIn(firmwareInfo))
            {
                consumedModuleIds.Add(OutputBinCalibrationModuleNumber);
            }
            return consumedModuleIds;
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            var properties = new List<PropertyItem>();
            // One property item per selected descriptor, in id-list order: eight items without a
            // time-domain filter bank, ten with one.
            foreach (var calDescriptor in GetCalibrationDescriptors(IsFrequencyDependentRearInputCalRequired(moduleDefinitionParams)))
            {
                // Checked before indexing so an unsupported data type fails with a message naming
                // the item rather than a bare KeyNotFoundException.
                if (!PropertyItemCreatorByDataType.ContainsKey(calDescriptor.DataType))
                {
                    throw new InvalidOperationException($"Cannot create Calibration Properties. Calibration item '{calDescriptor.PropertyItemId}' with DataType '{calDescriptor.DataType}' and DataModifier '{calDescriptor.DataModifier}' is not supported");
                }
                var propertyItem = PropertyItemCreatorByDataType[calDescriptor.DataType](calDescriptor.PropertyItemId);
                properties.Add(propertyItem);
            }
            return new PropertyGroup(StandardPropertyItemIds.CalibrationModule, properties);
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            var numCalBlocks = moduleDefinitionParams.FirmwareInfo.NumCalBlocks;
            var calibrationDescriptors = GetCalibrationDescriptors(IsFrequencyDependentRearInputCalRequired(moduleDefinitionParams));
            // The read action gets the full descriptor dictionary plus the id list to read, while
            // the write actions get only the selected descriptors; both choose their list with the
            // same firmware check, so reads and writes cover the same items.
            var actions = new List<EulearAction>
            {
                new EzairoReadCalibrationAction(numCalBlocks, AllKnownCalibrationDescriptors, IsFrequencyDependentRearInputCalRequired(moduleDefinitionParams) ? MultipleValueRearInputCalIds : SingleRearInputCalIds)
            };
            if (OutputBinCalibrationIn(moduleDefinitionParams.FirmwareInfo))
            {
                // write with output bin
                actions.Add(new EzairoWriteCalibrationAndOutputBinCalAction(numCalBlocks, calibrationDescriptors));
            }
            else
            {
                actions.Add(new EzairoWriteCalibrationAction(numCalBlocks, calibrationDescriptors));
            }
            return actions;
        }

        private static bool OutputBinCalibrationIn(FirmwareInfo firmwareInfo)
        {
            // Looks up module 60 with a second argument of 0; a null result means the firmware
            // lacks it, and otherwise its version must pass IsWithin(1, 1).
            var outputBinCalibrationModuleInfo = firmwareInfo.GetModuleInfoIfExistsFor(OutputBinCalibrationModuleNumber, 0);
            return outputBinCalibrationModuleInfo != null && outputBinCalibrationModuleInfo.ModuleVersion.IsWithin(1, 1);
        }

        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            // Returns the base class's NoCalibrationIdsRequired for every firmware.
            return NoCalibrationIdsRequired;
        }

        private static bool IsFrequencyDependentRearInputCalRequired(ModuleDefinitionParams moduleDefinitionParams)
        {
            // Frequency-dependent rear-input calibration is chosen solely by whether the firmware
            // defines a time-domain filter bank.
            return moduleDefinitionParams.FirmwareInfo.TimeDomainFilterBankDefinition != null;
        }

        public override IEnumerable<string> GetTags()
        {
            // Tags this module as a top-level module.
            return new[] { StandardTags.TopLevelModule };
        }
    }
}
