/*
 * Validates the device's standby properties and writes them as a four-word block. The words are
 * the enabled flag, the threshold in tenths of a second, the beep count and the beep length in FFT
 * frames. The frame count comes from the FFT bin count and sample rate given to the constructor,
 * and the read action reverses that conversion. All range checks run before the block is written,
 * so invalid input writes nothing.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.Standby
{
    using System;
    using System.Collections.Generic;

    using TorreVik.Eulear.Utilities;
    using PropertyItems;
    using PropertyItems.PropertyItemIds.Framework;
    using PropertyItems.PropertyItemIds.Standby;

    internal class EzairoStandbyWriteAction : EulearAction
    {
        public EzairoStandbyWriteAction(int numFftBins, decimal sampleRateHz)
        {
            this.NumFftBins = numFftBins;
            this.SampleRateHz = sampleRateHz;
        }

        public int NumFftBins { get; private set; }

        public decimal SampleRateHz { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var standbyModule = eulearActionParams.DeviceToActOn.Properties[StandardPropertyItemIds.GlobalModules][StandbyPropertyItemIds.StandbyModule];
            var submitWords = this.GetSubmitWords(standbyModule);

            EzairoStandbyCommon.CreateBlockReaderWriter(eulearActionParams).Write(0, submitWords);
            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(StandbyWriteActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }

        private IEnumerable<long> GetSubmitWords(PropertyItem standbyModule)
        {
            var enabled = standbyModule[StandbyPropertyItemIds.Enabled].AsBool();
            var threshold = standbyModule[StandbyPropertyItemIds.TimeThreshold_s].GetDecimal();
            var beeps = (int)standbyModule[StandbyPropertyItemIds.NumberOfBeeps].GetDecimal();
            // The beep count and length are truncated to int before the range checks, so 0.5 beeps
            // becomes 0 and fails the 1 to 1000 check.
            var mS = (int)standbyModule[StandbyPropertyItemIds.BeepLength_ms].GetDecimal();

            // The checks apply even when standby is disabled.
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("Standby TimeThreshold", "s", threshold, 0.1m, 10m);
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("Standby NumberOfBeeps", string.Empty, beeps, 1m, 1000m);
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("Standby BeepLength", "ms", mS, 1m, 20000m);

            // This cast truncates, unlike the rocker switch's rounding. Example: 2.55 s gives
            // 25.5, which becomes word 25.
            var thresholdWord = (int)(threshold * 10);
            // Example: 45 ms at 16000 Hz with 64 bins gives 11.25, truncated to 11 frames. That
            // reads back as 44 ms.
            var lenBins = (int)(mS / 1000m * this.SampleRateHz / this.NumFftBins);

            // The word order must match the read action's indices: 0 enabled, 1 threshold, 2
            // beeps, 3 length.
            return new long[] { enabled ? 1 : 0, thresholdWord, beeps, lenBins };
        }
    }
}
