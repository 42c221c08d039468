/*
 * Builds WAP noise-level threshold words, one per channel, or one per FFT bin when no channel
 * layout is given. Thresholds arrive as points keyed by channel end frequency and are remapped to
 * the actual channel end frequencies. Input calibration is interpolated onto the bins and, like
 * the per-bin gain adjusts, averaged into channels. CreateDataToSubmit then combines the three
 * lists with an FFT gain into one rounded word each.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyInterpreters;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.CAS.Commands
{
	internal class EzairoCasSubmitWapNoiseLevelThresholdsCommand : EzairoCasSubmitCommand
	{
		private readonly int baseCasCommandNumber;

		private int SubmitWapNoiseLevelThresholdsCommandId
		{
			get
			{
				return 8433666 + (baseCasCommandNumber << 4);
			}
		}

		public EzairoCasSubmitWapNoiseLevelThresholdsCommand(
			int baseCasCommandNumber,
			decimal sampleRateHz,
			int numberOfFftBins,
			IEnumerable<Point2D> thresholdsByChannelEndFrequencyHz_dBSPL,
			IEnumerable<Point2D> inputCalPoints_dB,
			IEnumerable<decimal> gainAdjustsInFftBins_dB,
			IEnumerable<int> channelStartFftBins = null)
		{
			this.baseCasCommandNumber = baseCasCommandNumber;
			FftBins = new FftBins(sampleRateHz, numberOfFftBins);
			InputCalInFftBins_dB = FftBins.InterpolateToBins(inputCalPoints_dB).ToList();
			GainAdjustsInFftBins_dB = gainAdjustsInFftBins_dB.ToList();
			ThresholdsByChannelEndFrequencyHz_dBSPL = thresholdsByChannelEndFrequencyHz_dBSPL.ToList();

			if (channelStartFftBins != null)
			{
				ChannelsInterpreter = new ChannelStartBinsInterpreter(numberOfFftBins, channelStartFftBins);
				// A given layout is validated at once, so a bad layout throws from the
				// constructor.
				ChannelsInterpreter.ThrowIfInvalid();
			}
			else
			{
				ChannelsInterpreter = null;
			}
		}

		private FftBins FftBins { get; set; }
		private IList<Point2D> ThresholdsByChannelEndFrequencyHz_dBSPL { get; set; }
		private IList<decimal> InputCalInFftBins_dB { get; set; }
		private IList<decimal> GainAdjustsInFftBins_dB { get; set; }
		private bool HasChannels { get { return ChannelsInterpreter != null; } }
		private ChannelStartBinsInterpreter ChannelsInterpreter { get; set; }

		public override int GetCommandId()
		{
			return SubmitWapNoiseLevelThresholdsCommandId;
		}

		public override IEnumerable<long> CreateDataToSubmit()
		{
			decimal fftGain = EzairoCommonMethods.GetFftGainFor(FftBins.NumberOfBins);
			var thresholds = CreateThresholdsInChannels().ToList();
			var inputCal = CreateInputCalibrationInChannels().ToList();
			var gainAdjusts = CreateGainAdjustInChannels().ToList();

			// This indexes inputCal and gainAdjusts by the thresholds' positions, so each must
			// hold at least as many entries as thresholds. Otherwise list indexing throws
			// ArgumentOutOfRangeException when the result is enumerated.
			return Enumerable.Range(0, thresholds.Count()).Select(i => GetWapThresholdDspWord(thresholds[i], inputCal[i], gainAdjusts[i], fftGain));
		}

		private IEnumerable<decimal> CreateThresholdsInChannels()
		{
			return ChannelRemapper.RemapDecibelPowersForEndFrequencies(ThresholdsByChannelEndFrequencyHz_dBSPL, CreateChannelEndFrequencies());
		}

		private IEnumerable<decimal> CreateChannelEndFrequencies()
		{
			if (!HasChannels)
			{
				return FftBins.GetBinEndFrequenciesHz();
			}

			// Each channel's last bin is mapped to that bin's end frequency, giving the
			// frequencies the thresholds are remapped onto.
			return ChannelsInterpreter.GetEndBins().Select(FftBins.GetEndFrequencyForBin);
		}

		private IEnumerable<decimal> CreateInputCalibrationInChannels()
		{
			return CreateValuesInChannelsByAveragingFftBins(InputCalInFftBins_dB);
		}

		private IEnumerable<decimal> CreateValuesInChannelsByAveragingFftBins(IEnumerable<decimal> valuesInFftBins)
		{
			if (!HasChannels)
			{
				return valuesInFftBins;
			}

			return ChannelsInterpreter.BinsToChannelsByAverage(valuesInFftBins);
		}

		private IEnumerable<decimal> CreateGainAdjustInChannels()
		{
			return CreateValuesInChannelsByAveragingFftBins(GainAdjustsInFftBins_dB);
		}

		private static long GetWapThresholdDspWord(decimal threshold_dBSPL, decimal inputCal_dB, decimal gainAdjust_dB, decimal fftGain)
		{
			// The gain adjust is subtracted and the other terms are added. Example: threshold 2,
			// input cal 1.01, gain adjust 0 and FFT gain 0 sum to 3.01, which scales to 3.01 *
			// 65536 / 3.01 = 65536 before rounding.
			return EzairoCommonMethods.RoundAndMaskDspWord((threshold_dBSPL + inputCal_dB - gainAdjust_dB + fftGain) * 65536m / 3.01m);
		}
	}
}
