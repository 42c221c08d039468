/*
 * Reports firmware details as property items. Five general values are always returned. When
 * internal info is turned on, four block and logging counts are added, along with a group for each
 * module holding its identifier and version parts.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;

namespace TorreVik.Eulear.EulearApi
{
    #region ACTION

    internal class GetFirmwareInfoAction : EulearAction
    {
        public GetFirmwareInfoAction(FirmwareInfo firmwareInfo, bool showInternalInfo)
        {
            FirmwareInfo = firmwareInfo;
            ShowInternalInfo = showInternalInfo;
        }

        public FirmwareInfo FirmwareInfo { get; private set; }
        public bool ShowInternalInfo { get; private set; }

        /// <summary>
        /// The order of the list is fixed: version, manufacturer, FFT bin count, sample rate,
        /// program count, then the internal items when ShowInternalInfo is set.
        /// </summary>
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var results = new List<PropertyItem>
            {
                    new NumericPropertyItem(GetFirmwareInfoActionIds.Out.FirmwareVersion) { Value = FirmwareInfo.FirmwareVersion },
                    new NumericPropertyItem(GetFirmwareInfoActionIds.Out.ManufacturerId) { Value = FirmwareInfo.ManufacturerId },
                    new NumericPropertyItem(GetFirmwareInfoActionIds.Out.NumberOfFftBins) { Value = FirmwareInfo.NumberOfFftBins },
                    new NumericPropertyItem(GetFirmwareInfoActionIds.Out.SamplingRate_Hz) { Value = FirmwareInfo.SampleRateHz },
                    new NumericPropertyItem(GetFirmwareInfoActionIds.Out.NumberOfPrograms) { Value = FirmwareInfo.NumPrograms }
            };


            if (ShowInternalInfo)
            {
                results.Add(new NumericPropertyItem(GetFirmwareInfoActionIds.Out.LoggingPeriodMinutes) { Value = FirmwareInfo.LoggingPeriodMinutes });
                results.Add(new NumericPropertyItem(GetFirmwareInfoActionIds.Out.NumCalBlocks) { Value = FirmwareInfo.NumCalBlocks });
                results.Add(new NumericPropertyItem(GetFirmwareInfoActionIds.Out.NumFittingTableBlocks) { Value = FirmwareInfo.NumFittingTableBlocks });
                results.Add(new NumericPropertyItem(GetFirmwareInfoActionIds.Out.NumMdaBlocks) { Value = FirmwareInfo.NumMdaBlocks });

                List<PropertyItem> moduleGroups = new List<PropertyItem>();

                // Sorting the dictionary keys gives the module groups a stable ascending order,
                // whatever order the dictionary enumerates in.
                List<int> moduleNumbers = FirmwareInfo.ModuleInfoDictionary.Keys.ToList();
                moduleNumbers.Sort();

                int moduleIndex = 0;
                foreach (int moduleNumber in moduleNumbers)
                {
                    var currentModuleInfo = FirmwareInfo.ModuleInfoDictionary[moduleNumber];
                    List<PropertyItem> moduleGroup = new List<PropertyItem>();

                    moduleGroup.Add(new NumericPropertyItem(GetFirmwareInfoActionIds.Out.ModuleNumber) { Value = currentModuleInfo.ModuleIdentifier.ModuleNumber });
                    moduleGroup.Add(new NumericPropertyItem(GetFirmwareInfoActionIds.Out.Variant) { Value = currentModuleInfo.ModuleIdentifier.Variant });
                    moduleGroup.Add(new NumericPropertyItem(GetFirmwareInfoActionIds.Out.Version) { Value = currentModuleInfo.ModuleVersion.Version });
                    moduleGroup.Add(new NumericPropertyItem(GetFirmwareInfoActionIds.Out.Revision) { Value = currentModuleInfo.ModuleVersion.Revision });
                    moduleGroup.Add(new NumericPropertyItem(GetFirmwareInfoActionIds.Out.Update) { Value = currentModuleInfo.ModuleVersion.Update });

                    // Groups are named by their position in the sorted list, not by module number.
                    // Modules 7, 2 and 9 become groups "0", "1" and "2" holding modules 2, 7 and
                    // 9. The invariant culture makes the names plain digits in any locale.
                    moduleGroups.Add(new PropertyGroup(moduleIndex.ToString(CultureInfo.InvariantCulture), moduleGroup));
                    moduleIndex++;
                }

                // With no modules the Modules group is still added, but it is empty.
                results.Add(new PropertyGroup(GetFirmwareInfoActionIds.Out.Modules, moduleGroups));
            }

            return results;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            // The definition carries only the action ID, as the action takes no input properties.
            return new PropertyGroup(GetFirmwareInfoActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }
    }

    #endregion
}
