/*
 * Sends the program's ISS state to the device as three words: an enable flag followed by a
 * threshold split into lower and upper 24-bit words. The threshold is validated first. It is then
 * adjusted by the average front-inlet calibration and the average gain adjust, converted from dB
 * to a 2^47-scaled linear value, rounded and clamped. The action is not public and is tagged as a
 * program module submit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.ISS
{
    class EzairoIssSubmitAction : EulearAction
    {
        private const int IssSubmitCommand = 0x8001B2;

        public EzairoIssSubmitAction(FftBins fftBins)
        {
            FftBins = fftBins;
        }

        public FftBins FftBins { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            IssPropertiesInterpreter issPropertiesInterpreter = new IssPropertiesInterpreter(eulearActionParams.PropertyToActOn);
            issPropertiesInterpreter.ValidateIssProperties();

            bool enabled = issPropertiesInterpreter.Enabled;

            // When disabled, the two threshold words stay 0, so the payload is [0, 0, 0].
            long[] words = new long[2];
            if (enabled)
            {
                words = CalculateThresholdWords(issPropertiesInterpreter.Threshold_dBSPL, eulearActionParams.Scheme2FrontInputCal(false), eulearActionParams.GetGainAdjusts(), FftBins.SampleRateHz, FftBins.NumberOfBins);
            }

            IEnumerable<long> data = (new List<long> { enabled ? 1 : 0}).Concat(words);

            CommandHistory history = eulearActionParams.CommandHistories[CommandHistoryIds.ProgramRAM];

            eulearActionParams.ConnectionAgent.SendData(IssSubmitCommand, data, history);

            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.ISS.IssSubmitActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.ProgramModuleSubmitAction };
        }

        public override bool IsPublic()
        {
            return false;
        }

        private static long[] CalculateThresholdWords(decimal threshold_dBSPL, IEnumerable<Point2D> inputCalibration, IEnumerable<decimal> gainAdjustsInFftBins, decimal sampleRateHz, int numberOfFftBins)
        {
            // The calibration points are interpolated onto FFT bins built from the same sample
            // rate and bin count, then averaged.
            double averageCalibrationAdjust = new FftBins(sampleRateHz, numberOfFftBins).InterpolateToBins(inputCalibration).Average(x => (double)x);

            double averageGainAdjust = gainAdjustsInFftBins.Average(g => (double)g);

            // For example, a 60 dB SPL threshold with a calibration average of -80 and a gain
            // average of 0 gives 60 + 3 - 80 - 0 = -17.
            double baseTen = (double)threshold_dBSPL + 3 + averageCalibrationAdjust - averageGainAdjust;

            // 140737488355328 is 2^47, so a baseTen of 0 maps to 2^47. The Min below clamps that,
            // and any positive baseTen, to 2^47 - 1. For example, a baseTen of -10 gives
            // 14073748835532.8, which rounds to 14073748835533.
            double rawNumber = 140737488355328 * Math.Pow(10, (baseTen / 10.0));

            long bigNumber = (long)(CommonMath.StandardRound((decimal)Math.Min(140737488355327, rawNumber), 0));

            // The value fits in 47 bits, so the upper word carries bits 24 to 46 and the lower
            // word carries bits 0 to 23.
            long upperWord = bigNumber >> 24;
            long lowerWord = (bigNumber & 0xFFFFFF);

            return new [] { lowerWord, upperWord };
        }
    }
}
