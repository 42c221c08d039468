/*
 * Computes one A-weighted total power in dB from the per-channel log2 power words. It reads the
 * words from the device and takes each channel's start bin from the PowerInModule properties, so
 * those must be loaded or set beforehand. It also interpolates the front input calibration onto
 * the FFT bins. CalculateTotalPower then corrects each channel's level in dB, converts it to
 * linear power, sums the channels and converts back to dB.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyInterpreters;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.PowerIn
{
    class EzairoPowerInReadTotalPowerAction : EulearAction
    {
        public EzairoPowerInReadTotalPowerAction(int numFftBins, decimal sampleRate)
        {
            NumFftBins = numFftBins;
            SampleRate = sampleRate;
        }

        public int NumFftBins { get; private set; }
        public decimal SampleRate { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var readWords = eulearActionParams.ConnectionAgent.ReadData(EzairoPowerInConstants.ReadChannelLog2PowerCommand, EzairoPowerInConstants.NumChannels).ToArray();
            var startBins = ((PropertyGroup)eulearActionParams.DeviceToActOn.Properties[PropertyItemIds.Framework.StandardPropertyItemIds.GlobalModules][PropertyItemIds.PowerIn.PowerInPropertyItemIds.PowerInModule][PropertyItemIds.PowerIn.PowerInPropertyItemIds.Channels]).Select(channel => (int)channel[PropertyItemIds.PowerIn.PowerInPropertyItemIds.StartBin].GetDecimal()).ToArray();
            // Calibration values are truncated to int after interpolation, which drops any
            // fractional part.
            var inputCal = new FftBins(SampleRate, NumFftBins).InterpolateToBins(eulearActionParams.Scheme2FrontInputCal()).Select(x=>(int)x).ToArray();

            var totalPower = CalculateTotalPower(NumFftBins, SampleRate, readWords, startBins, inputCal);
            var propertyItem = new NumericPropertyItem(PropertyItemIds.PowerIn.PowerInReadTotalPowerActionIds.Out.TotalPower_dB) { Value = (decimal)totalPower };
            return new[] { propertyItem };
        }

        static double CalculateTotalPower(int numFftBins, decimal sampleRate, long[] readWords, int[] startBins, int[] inputCal)
        {
            var fftBins = new FftBins(sampleRate, numFftBins);
            var channelTools = new ChannelStartBinsInterpreter(numFftBins, startBins);

            var binCentreFrequenciesHz = fftBins.GetBinCentreFrequenciesHz().ToArray();

            var fftGain = (double)EzairoCommonMethods.GetFftGainFor(numFftBins);

            var fixedPointFormat = new FixedPointType(true, 7, 16);
            // Each word is decoded with a signed fixed-point format and then reduced by 1 before
            // it is used.
            var log2PowerValues = readWords.Select(fixedPointFormat.FixedPointToDecimal).Select(x => (double)x - 1).ToArray();
            // Each channel gets the average centre frequency of its bins, and its A-weighting is
            // evaluated there; the calibration is averaged per channel in the same way.
            var avgBinsPerChannel = channelTools.BinsToChannelsByAverage(binCentreFrequenciesHz).Select(x => (double)x).ToArray();
            var binsToCopyInputCalFrom = channelTools.BinsToChannelsByAverage(inputCal.Select(x => (decimal)x)).Select(x => (double)x).ToArray();
            var aweightingDb = avgBinsPerChannel.Select(AWeight).Select(x => 20 * Math.Log10(x)).ToArray();

            var powersPerChannel = new double[16];
            // The loop is fixed at 16 channels, so the read words and every per-channel array need
            // at least 16 entries or indexing throws.
            for (int i = 0; i < 16; i++)
            {
                // 3.01 ≈ 10·log10(2), which converts a log2 power into dB. The calibration and FFT
                // gain are then subtracted and the A-weighting gain is added.
                var powerDb = 3.01 * log2PowerValues[i] - binsToCopyInputCalFrom[i] - fftGain  + aweightingDb[i];
                powersPerChannel[i] = Math.Pow(10, powerDb / 10d);
            }

            // Powers are summed in linear form, so two channels at 0 dB each give 2, about 3.01 dB
            // in total.
            var totalPower = powersPerChannel.Sum();

            return 10 * Math.Log10(totalPower);
        }

        static double AWeight(double frequency)
        {
            var f = frequency;
            // This is the A-weighting response for a frequency in Hz. The added 2 dB brings it to
            // about 0 dB at 1 kHz, and the result is returned as a linear amplitude ratio that the
            // caller turns back into dB with 20·log10.
            var ra = Math.Pow(12200, 2) * Math.Pow(f, 4) / ((Math.Pow(f, 2) + Math.Pow(20.6, 2)) * Math.Sqrt((Math.Pow(f, 2) + Math.Pow(107.7, 2)) * (Math.Pow(f, 2) + Math.Pow(737.9, 2))) * (Math.Pow(f, 2) + Math.Pow(12200d, 2)));
            var a = 2 + 20d * Math.Log10(ra);

            return Math.Pow(10, a / 20);
        }

        public override PropertyGroup CreateActionDefinition()
        {
            // There are no inputs to this action
            return new PropertyGroup(PropertyItemIds.PowerIn.PowerInReadTotalPowerActionIds.Action);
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
}
