/*
 * Decides from the firmware module table whether the WDRC module and its calibration module are
 * present in supported versions, and builds what the API exposes for them. The same checks drive
 * the consumed module numbers, the property group and the action list, so a module that fails them
 * contributes nothing. Property sizes come from bit fields of the WDRC module variant, and the
 * live display actions are added only when module 1 reports a variant of at least 5.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.WDRC
{
    using System;
    using System.Collections.Generic;

    using TorreVik.Eulear.EulearApi.PropertyItems;
    using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories;
    using TorreVik.Eulear.Utilities;

    /// <summary>
    /// The WDRC module definition for the Ezairo ADSP.
    /// </summary>
    internal class EzairoWdrcModuleDefinition : BaseModuleDefinitionImpl
    {
        public const int WdrcModuleNumber = 12;

        public const int WdrcCalibrationModuleNumber = 56;

        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            var result = new List<int>();
            if (IsWdrcSupported(firmwareInfo))
            {
                result.Add(WdrcModuleNumber);
                // The calibration module is reported only when WDRC itself is supported, even if
                // the calibration module is present.
                if (IsWdrcCalibrationSupported(firmwareInfo))
                {
                    result.Add(WdrcCalibrationModuleNumber);
                }
            }

            return result;
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            FirmwareInfo firmwareInfo = moduleDefinitionParams.FirmwareInfo;
            if (IsWdrcSupported(firmwareInfo))
            {
                WdrcVariantInfo wdrcVariantInfo = CreateWdrcVariantInfo(firmwareInfo);
                int numChannels = wdrcVariantInfo.MaxNumCompressionChannels;
                int numKneePointPairs = wdrcVariantInfo.MaxNumKneePoints;
                // Channel and knee point counts are maximums decoded from the WDRC module variant,
                // not the counts in use.
                var wdrcPropertyItemFactory = new WdrcPropertyItemFactory(firmwareInfo.CreateFftBins(), numChannels, numKneePointPairs);
                return wdrcPropertyItemFactory.CreateProperties();
            }

            // Null signals that this firmware has no WDRC properties.
            return null;
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            var result = new List<EulearAction>();
            FirmwareInfo firmwareInfo = moduleDefinitionParams.FirmwareInfo;
            if (IsWdrcSupported(firmwareInfo))
            {
                FftBins fftBins = firmwareInfo.CreateFftBins();
                // With calibration, three actions replace the plain record and submit pair.
                if (IsWdrcCalibrationSupported(firmwareInfo))
                {
                    result.Add(new EzairoWdrcWithCalibrationRecordDataAction(fftBins, moduleDefinitionParams.RecordDataBitValuePackerFactory));
                    // This action gets the legacy packer, unlike the record action, which uses the
                    // factory passed in the parameters.
                    result.Add(new EzairoWdrcWithCalibrationAfterSetRecordDataAction(fftBins.NumberOfBins, VariableBitValuePackerFactory.LegacyInstance));
                    result.Add(new EzairoWdrcWithCalibrationSubmitAction(fftBins));
                }
                else
                {
                    result.Add(new EzairoWdrcRecordDataAction(fftBins, moduleDefinitionParams.RecordDataBitValuePackerFactory));
                    result.Add(new EzairoWdrcSubmitAction(fftBins));
                }

                if (IsWdrcLiveDisplaySupported(firmwareInfo))
                {
                    // Every live display action gets the same bin count and program count;
                    // channel-based ones also get the sample rate.
                    int numFftBins = firmwareInfo.NumberOfFftBins;
                    var sampleRateHz = (decimal)firmwareInfo.SampleRateHz;
                    int numPrograms = firmwareInfo.NumPrograms;
                    result.Add(new EzairoWdrcGetBinInputsAction(numFftBins, numPrograms));
                    result.Add(new EzairoWdrcGetBin2ccCouplerGainsAction(numFftBins, numPrograms));
                    result.Add(new EzairoWdrcGetBinInputsAnd2ccCouplerGainsAction(numFftBins, numPrograms));
                    result.Add(new EzairoWdrcGetChannelInputsAction(numFftBins, sampleRateHz, numPrograms));
                    result.Add(new EzairoWdrcGetChannel2ccCouplerGainsAction(numFftBins, sampleRateHz, numPrograms));
                    result.Add(new EzairoWdrcGetChannelInputsAnd2ccCouplerGainsAction(numFftBins, sampleRateHz, numPrograms));
                    result.Add(new EzairoWdrcGetChannelOutputsAction(numFftBins, sampleRateHz, numPrograms));
                    result.Add(new EzairoWdrcGetChannelGainsAction(numFftBins, sampleRateHz, numPrograms));
                    result.Add(new EzairoWdrcGetChannelOutputsAndGainsAction(numFftBins, sampleRateHz, numPrograms));
                }
            }

            return result;
        }

        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            if (IsWdrcSupported(firmwareInfo))
            {
                // WDRC needs calibration ids 3 and 1 whenever it is supported, with or without the
                // calibration module.
                return new[] { 3, 1 };
            }

            return NoCalibrationIdsRequired;
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.ProgramModule };
        }

        private static bool IsWdrcSupported(FirmwareInfo firmwareInfo)
        {
            FirmwareModuleInfo wdrcModuleInfo = firmwareInfo.GetModuleInfoIfExistsFor(WdrcModuleNumber);
            if (wdrcModuleInfo != null)
            {
                // This check runs before the supported-range check, so a version matched by
                // IsWithin(1, 1) throws and fails the caller instead of returning false.
                if (wdrcModuleInfo.ModuleVersion.IsWithin(1, 1))
                {
                    throw new InvalidOperationException("WDRC version 1.1.1 is not supported");
                }

                // Only versions matched by IsWithin(2, 2) are supported; any other version returns
                // false.
                return wdrcModuleInfo.ModuleVersion.IsWithin(2, 2);
            }

            return false;
        }

        private static bool IsWdrcCalibrationSupported(FirmwareInfo firmwareInfo)
        {
            FirmwareModuleInfo wdrcCalibrationInfo = firmwareInfo.GetModuleInfoIfExistsFor(
                WdrcCalibrationModuleNumber, 
                0);

            return wdrcCalibrationInfo != null && wdrcCalibrationInfo.ModuleVersion.IsWithin(1, 1);
        }

        private static bool IsWdrcLiveDisplaySupported(FirmwareInfo firmwareInfo)
        {
            FirmwareModuleInfo dspRevisionIDInfo = firmwareInfo.GetModuleInfoIfExistsFor(1);
            if (dspRevisionIDInfo == null)
            {
                return false;
            }

            // Live display depends on the variant of module 1, not on the WDRC module's own
            // version.
            return dspRevisionIDInfo.ModuleIdentifier.Variant >= 5;
        }

        private static WdrcVariantInfo CreateWdrcVariantInfo(FirmwareInfo firmwareInfo)
        {
            // Called only after IsWdrcSupported found the module, so this lookup has a result
            // here.
            return new WdrcVariantInfo(firmwareInfo.GetModuleInfoIfExistsFor(EzairoWdrcModuleDefinition.WdrcModuleNumber).ModuleIdentifier.Variant);
        }

        /// <summary>
        /// Decodes the WDRC variant number: the low 6 bits plus one give the channel maximum, and
        /// the next 3 bits plus one give the knee point maximum. For variant 79 (64 + 15) that is
        /// 16 channels and 2 knee points.
        /// </summary>
        public class WdrcVariantInfo
        {
            public WdrcVariantInfo(int variantNumber)
            {
                VariantNumber = variantNumber;
            }

            private int VariantNumber { get; set; }
            public int MaxNumCompressionChannels
            {
                // The mask limits the result to 1 through 64.
                get { return (VariantNumber & 0x3F) + 1; }
            }

            public int MaxNumKneePoints
            {
                // Bits 6 to 8 give 1 through 8; higher bits are ignored.
                get { return ((VariantNumber >> 6) & 0x7) + 1; }
            }
        }
    }
}
