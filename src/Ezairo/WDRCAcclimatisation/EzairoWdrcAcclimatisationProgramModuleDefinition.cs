using System;
using System.Collections.Generic;
using System.Linq;

using TorreVik.Eulear.EulearApi.Ezairo.WDRC;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.Utilities;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WDRCAcclimatisation;

namespace TorreVik.Eulear.EulearApi.Ezairo.WDRCAcclimatisation
{
    /// <summary>
    /// The <see cref="IModuleDefinition"/> for the Ezairo WDRC Acclimatisation Module's Program.
    /// </summary>
    internal class EzairoWdrcAcclimatisationProgramModuleDefinition : BaseModuleDefinitionImpl
    {
        private const int EzairoWdrcAcclimatisationModuleNumber = 42;

        private const int EzairoWdrcModuleNumber = 12;

        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            if (!IsWdrcAcclimatisationSupported(firmwareInfo))
                return NoModulesConsumed;

            var result = new[] { EzairoWdrcAcclimatisationModuleNumber };
            return result;
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            // Support the case where the WDRC Acclimatisation ModuleNumber exists, but the WDRC ModuleNumber doesn't
            var firmwareInfo = moduleDefinitionParams.FirmwareInfo;
            if (!IsWdrcAcclimatisationSupported(firmwareInfo))
                return NoProperties;

            var wdrcModuleInfo = firmwareInfo.GetModuleInfoIfExistsFor(EzairoWdrcModuleNumber);
            // The acclimatisation module can be present without the WDRC module. Channel and knee
            // point counts come only from the WDRC variant, so nothing is created without it.
            if (wdrcModuleInfo == null)
                return NoProperties;
            
            var wdrcVariantInfo =
                new EzairoWdrcModuleDefinition.WdrcVariantInfo(wdrcModuleInfo.ModuleIdentifier.Variant);

            var numChannels = wdrcVariantInfo.MaxNumCompressionChannels;

            var propertyItems = new PropertyItem[]
                                    {
                                        new ChoicePropertyItem(
                                            WdrcAcclimatisationProgramPropertyItemIds.Enabled,
                                            BooleanChoice.AllChoices.Cast<Choice>(),
                                            BooleanChoice.False),
                                        new ChoicePropertyItem(
                                            WdrcAcclimatisationProgramPropertyItemIds.FixedModeEnabled,
                                            BooleanChoice.AllChoices.Cast<Choice>(),
                                            BooleanChoice.False),
                                        new NumericPropertyItem(
                                            WdrcAcclimatisationProgramPropertyItemIds.FixedModePercentLevel)
                                        {
                                            Value = 0
                                        },
                                        new NumericPropertyItem(
                                            WdrcAcclimatisationProgramPropertyItemIds.CompressionRatioToAcclimatise)
                                        {
                                            Value = Math.Min(2, wdrcVariantInfo.MaxNumKneePoints)
                                        },
                                        CreateMaxBinGainDeltasPropertyGroup(firmwareInfo.NumberOfFftBins),
                                        CreateCompressionRatioDeltasPropertyGroup(numChannels)
                                    };

            var result = new PropertyGroup(
                WdrcAcclimatisationProgramPropertyItemIds.WdrcAcclimatisationModule,
                propertyItems);

            return result;
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            // Support the case where the WDRC Acclimatisation ModuleNumber exists, but the WDRC ModuleNumber doesn't
            var firmwareInfo = moduleDefinitionParams.FirmwareInfo;
            if (!IsWdrcAcclimatisationSupported(firmwareInfo))
                return NoActions;

            var wdrcModuleInfo = firmwareInfo.GetModuleInfoIfExistsFor(EzairoWdrcModuleNumber);
            if (wdrcModuleInfo == null)
                return NoActions;

            var wdrcVariantInfo =
                new EzairoWdrcModuleDefinition.WdrcVariantInfo(wdrcModuleInfo.ModuleIdentifier.Variant);
            var numChannels = wdrcVariantInfo.MaxNumCompressionChannels;
            var numKneePoints = wdrcVariantInfo.MaxNumKneePoints;

            var recordDataAction = new EzairoWdrcAcclimatisationProgramRecordDataAction(
                firmwareInfo.NumberOfFftBins,
                numChannels,
                moduleDefinitionParams.RecordDataBitValuePackerFactory);

            var submitAction = new EzairoWdrcAcclimatisationProgramSubmitAction(
                firmwareInfo.NumberOfFftBins,
                numKneePoints);

            var result = new EulearAction[] { recordDataAction, submitAction };

            return result;
        }
        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            return NoCalibrationIdsRequired;
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.ProgramModule };
        }

        #region Property Creation

        private static bool IsWdrcAcclimatisationSupported(FirmwareInfo firmwareInfo)
        {
            var wdrcAcclimatisationModuleInfo = firmwareInfo.GetModuleInfoIfExistsFor(
                EzairoWdrcAcclimatisationModuleNumber,
                0);

            // Both module 42 and version 1.1 are required. Every public member checks this first,
            // so older firmware gets neither properties nor actions.
            return wdrcAcclimatisationModuleInfo != null &&
                   wdrcAcclimatisationModuleInfo.ModuleVersion.IsWithin(1, 1);
        }

        private static PropertyGroup CreateMaxBinGainDeltasPropertyGroup(int numFftBins)
        {
            // Create a second level group for all of the max bin gain deltas, one for each FFT bin.
            var items = new List<PropertyItem>();

            for (var i = 0; i < numFftBins; i++)
            {
                // Create the item for this bin's max bin gain delta.
                var item = new NumericPropertyItem(i.ToString()) { Value = 0 };
                items.Add(item);
            }

            // Add to the sub-level group. We must do this so if we update the property we only
            // update this group in the XML rather than repeatedly appending a childless group to the XML.
            var result = new PropertyGroup(
                WdrcAcclimatisationProgramPropertyItemIds.MaxBinGainDeltas_dB,
                items);

            return result;
        }

        private static PropertyGroup CreateCompressionRatioDeltasPropertyGroup(int numChannels)
        {
            // Create a second level group for all of the compression ratio deltas, one for each channel.
            var items = new List<PropertyItem>();

            for (var i = 0; i < numChannels; i++)
            {
                // Create the item for this channel's compression ratio delta.
                var item = new NumericPropertyItem(i.ToString()) { Value = 0 };
                items.Add(item);
            }

            // Add to the sub-level group. We must do this so if we update the property we only
            // update this group in the XML rather than repeatedly appending a childless group to the XML.
            var result = new PropertyGroup(
                WdrcAcclimatisationProgramPropertyItemIds.CompressionRatioDeltas,
                items);

            return result;
        }
        #endregion
    }
}
