/*
 * Reads the standby block and decodes it into the device's standby properties. The words are the
 * enabled flag, the threshold in tenths of a second, the beep count and the beep length in FFT
 * frames. The FFT bin count and sample rate given to the constructor turn the frame count back
 * into milliseconds. When standby is disabled, only Enabled is updated.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.Standby
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PropertyItems;
    using PropertyItems.PropertyItemIds.Framework;
    using PropertyItems.PropertyItemIds.Standby;

    internal class EzairoStandbyReadAction : EulearAction
    {
        /// <summary>
        /// These must match the values given to the write action, or the beep length will not read
        /// back as written.
        /// </summary>
        public EzairoStandbyReadAction(int numFftBins, decimal sampleRateHz)
        {
            this.NumFftBins = numFftBins;
            this.SampleRateHz = sampleRateHz;
        }

        public int NumFftBins { get; private set; }

        public decimal SampleRateHz { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var readWords = EzairoStandbyCommon.CreateBlockReaderWriter(eulearActionParams).Read(0, 1);

            var standbyModule = eulearActionParams.DeviceToActOn.Properties[StandardPropertyItemIds.GlobalModules][StandbyPropertyItemIds.StandbyModule];

            this.SetValuesIntoProperties(readWords, standbyModule);
            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(StandbyReadActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }

        private void SetValuesIntoProperties(IEnumerable<long> readValues, PropertyItem standbyModule)
        {
            var readWords = readValues.ToList();

            var isEnabled = readWords[0] != 0;
            // When standby is disabled, the other properties keep their previous values.
            if (isEnabled)
            {
                var timeThreshold = readWords[1];
                var numberOfBeeps = readWords[2];
                // Frames × bins / rate × 1000, then truncated by the cast. Example: 10 frames, 64
                // bins and 16000 Hz give 10 / 16000 × 64 × 1000 = 40 ms.
                var lenMS = (int)((decimal)readWords[3] / this.SampleRateHz * this.NumFftBins * 1000);

                standbyModule[StandbyPropertyItemIds.TimeThreshold_s].SetDecimal(timeThreshold / 10m);
                standbyModule[StandbyPropertyItemIds.NumberOfBeeps].SetDecimal(numberOfBeeps);
                standbyModule[StandbyPropertyItemIds.BeepLength_ms].SetDecimal(lenMS);
            }

            // Enabled is set last, after the other values when standby is enabled.
            standbyModule[StandbyPropertyItemIds.Enabled].SetBool(isEnabled);
        }
    }
}
