/*
 * Encodes the CAS parameter block as a fixed sequence of 15 DSP words, sent under a command id
 * derived from the base CAS command number. The constructor stores every setting and then
 * validates them all, so invalid input throws before the object exists. Optional WAP settings and
 * an optional channel layout affect only their own words. When they are absent, those words are
 * sent as zeros, which keeps the block length and the word positions unchanged. CreateDataToSubmit
 * flattens the per-section sequences in their fixed order.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyInterpreters;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.CAS.Commands
{
	internal class EzairoCasSubmitParametersCommand : EzairoCasSubmitCommand
	{
		private readonly int baseCasCommandNumber;

		private int SubmitParametersCommandId
		{
			get
			{
				// Base 2 gives 8404994 + (2 << 4) = 8405026.
				return 8404994 + (baseCasCommandNumber << 4);
			}
		}

		public EzairoCasSubmitParametersCommand(
			int baseCasCommandNumber,
			decimal sampleRateHz,
			int numberOfFftBins,
			bool fixedGainEnabled,
			bool molsEnabled,
			decimal comfortPercentile,
			decimal comfortSlewRate_dB_per_s,
			decimal audibilityPercentile,
			decimal audibilitySlewRate_dB_per_s,
			decimal gainSlewDown_dB_per_s,
			decimal gainSlewUp_dB_per_s,
			bool loudDetectEnabled,
			decimal loudDetectThresholdPercentOfChannels,
			decimal loudDetectSlewDown_dB_per_s,
			decimal loudDetectSlewUp_dB_per_s,
			bool? minGainEnabled = null,
			bool? adaptiveEnabled = null,
			decimal? snrThreshold_dB = null,
			decimal? adaptionTime_s = null,
			IEnumerable<int> channelStartFftBins = null)
		{
			this.baseCasCommandNumber = baseCasCommandNumber;
			SampleRateHz = sampleRateHz;
			NumberOfFftBins = numberOfFftBins;
			FixedGainEnabled = fixedGainEnabled;
			MolsEnabled = molsEnabled;
			ComfortPercentile = comfortPercentile;
			ComfortSlewRate_dB_per_s = comfortSlewRate_dB_per_s;
			AudibilityPercentile = audibilityPercentile;
			AudibilitySlewRate_dB_per_s = audibilitySlewRate_dB_per_s;
			GainSlewDown_dB_per_s = gainSlewDown_dB_per_s;
			GainSlewUp_dB_per_s = gainSlewUp_dB_per_s;
			MinGainEnabled = minGainEnabled;
			LoudDetectEnabled = loudDetectEnabled;
			LoudDetectThresholdPercentOfChannels = loudDetectThresholdPercentOfChannels;
			LoudDetectSlewDown_dB_per_s = loudDetectSlewDown_dB_per_s;
			LoudDetectSlewUp_dB_per_s = loudDetectSlewUp_dB_per_s;
			AdaptiveEnabled = adaptiveEnabled;
			SnrThreshold_dB = snrThreshold_dB;
			AdaptionTime_s = adaptionTime_s;
			// A null start-bin list leaves channels unsupported, and a given layout is only
			// checked later, in ThrowIfChannelsInvalid.
			ChannelsInterpreter = channelStartFftBins == null ? null : new ChannelStartBinsInterpreter(NumberOfFftBins, channelStartFftBins);
			ThrowIfParametersInvalid();
		}

		private decimal SampleRateHz { get; set; }
		private int NumberOfFftBins { get; set; }
		private bool FixedGainEnabled { get; set; }
		private bool MolsEnabled { get; set; }
		private decimal ComfortPercentile { get; set; }
		private decimal ComfortSlewRate_dB_per_s { get; set; }
		private decimal AudibilityPercentile { get; set; }
		private decimal AudibilitySlewRate_dB_per_s { get; set; }
		private decimal GainSlewDown_dB_per_s { get; set; }
		private decimal GainSlewUp_dB_per_s { get; set; }
		private bool LoudDetectEnabled { get; set; }
		private decimal LoudDetectThresholdPercentOfChannels { get; set; }
		private decimal LoudDetectSlewDown_dB_per_s { get; set; }
		private decimal LoudDetectSlewUp_dB_per_s { get; set; }

		/// <summary>
		/// Only AdaptiveEnabled is tested, which is enough because validation has already required
		/// the other two WAP values to be present whenever it is.
		/// </summary>
		private bool WapIsSupported { get { return AdaptiveEnabled.HasValue; } }
		private bool ChannelsAreSupported { get { return ChannelsInterpreter != null; } }

		/// <summary>
		/// Without a channel layout each FFT bin counts as a channel, so 64 bins give 64 channels.
		/// </summary>
		private int EffectiveNumberOfChannels
		{
			get
			{
				if (!ChannelsAreSupported)
				{
					return NumberOfFftBins;
				}

				return ChannelsInterpreter.NumberOfChannels;
			}
		}

		private bool? MinGainEnabled { get; set; }
		private bool? AdaptiveEnabled { get; set; }
		private decimal? SnrThreshold_dB { get; set; }
		private decimal? AdaptionTime_s { get; set; }
		private ChannelStartBinsInterpreter ChannelsInterpreter { get; set; }

		private void ThrowIfParametersInvalid()
		{
			ThrowIfMandatoryParametersInvalid();
			// This must run before ThrowIfWapParametersInvalid, which reads SnrThreshold_dB.Value
			// and AdaptionTime_s.Value; those reads are only safe once all three WAP values are
			// known to be present.
			ThrowIfSomeButNotAllWapParametersWereSupplied();
			ThrowIfWapParametersInvalid();
			ThrowIfChannelsInvalid();
		}

		private void ThrowIfMandatoryParametersInvalid()
		{
			EzairoCasParameterChecker.ThrowIfPercentileIsInvalid("ComfortPercentile", ComfortPercentile);
			EzairoCasParameterChecker.ThrowIfPercentileIsInvalid("AudibilityPercentile", AudibilityPercentile);
			EzairoCasParameterChecker.ThrowIfOutputMagnitudeSlewIsInvalid("ComfortSlewRate", ComfortSlewRate_dB_per_s);
			EzairoCasParameterChecker.ThrowIfOutputMagnitudeSlewIsInvalid("AudibilitySlewRate", AudibilitySlewRate_dB_per_s);
			EzairoCasParameterChecker.ThrowIfGainSlewIsInvalid("GainSlewUp", GainSlewUp_dB_per_s);
			EzairoCasParameterChecker.ThrowIfGainSlewIsInvalid("GainSlewDown", GainSlewDown_dB_per_s);
		}

		private void ThrowIfSomeButNotAllWapParametersWereSupplied()
		{
			// MinGainEnabled is not part of this group and may be supplied alone.
			ExceptionMethods.ThrowInvalidOperationIfSomeButNotAllValuesAreSupplied(new object[] { AdaptiveEnabled, SnrThreshold_dB, AdaptionTime_s }, "EzairoCasSubmitParametersCommand: Wap Parameters: ");
		}

		private void ThrowIfWapParametersInvalid()
		{
			if (!WapIsSupported)
			{
				return;
			}

			EzairoCasParameterChecker.ThrowIfWapSnrThresholdInvalid(SnrThreshold_dB.Value);
			EzairoCasParameterChecker.ThrowIfWapAdaptionTimeInvalid(AdaptionTime_s.Value);
		}

		private void ThrowIfChannelsInvalid()
		{
			if (!ChannelsAreSupported)
			{
				return;
			}

			ChannelsInterpreter.ThrowIfInvalid();
		}

		public override int GetCommandId()
		{
			return SubmitParametersCommandId;
		}

		public override IEnumerable<long> CreateDataToSubmit()
		{
			// Concatenates the sections from GetWordSequences in order: 1 + 6 + 3 + 2 + 3 = 15
			// words, the same count whether or not WAP and channels are supported.
			return GetWordSequences().SelectMany(x => x);
		}

		private IEnumerable<IEnumerable<long>> GetWordSequences()
		{
			yield return GetWord1Options();
			yield return GetWords2To7Slews();
			yield return GetWords8To10LoudDetect();
			yield return GetWords11To12Wap();
			yield return GetWords13To15Channels();
		}

		private IEnumerable<long> GetWord1Options()
		{
			// Starts at 1 and adds one flag per option; the MOL flag is set when MOLs are
			// disabled, so its sense is inverted.
			yield return 1L + CommonMath.SetBitIf(FixedGainEnabled, 1) + CommonMath.SetBitIf(!MolsEnabled, 2) + CommonMath.SetBitIf(MinGainEnabled, 3) + CommonMath.SetBitIf(AdaptiveEnabled, 4);
		}

		private IEnumerable<long> GetWords2To7Slews()
		{
			// The order is comfort up, comfort down, audibility up, audibility down, then gain
			// slew up and gain slew down; each percentile is paired with its own slew rate.
			yield return EzairoCasCommonMethods.GetOutputMagnitudeSlewUpDspWord(ComfortPercentile, ComfortSlewRate_dB_per_s, SampleRateHz);
			yield return EzairoCasCommonMethods.GetOutputMagnitudeSlewDownDspWord(ComfortPercentile, ComfortSlewRate_dB_per_s, SampleRateHz);
			yield return EzairoCasCommonMethods.GetOutputMagnitudeSlewUpDspWord(AudibilityPercentile, AudibilitySlewRate_dB_per_s, SampleRateHz);
			yield return EzairoCasCommonMethods.GetOutputMagnitudeSlewDownDspWord(AudibilityPercentile, AudibilitySlewRate_dB_per_s, SampleRateHz);
			yield return EzairoCasCommonMethods.GetGainSlewDspWord(GainSlewUp_dB_per_s, SampleRateHz);
			yield return EzairoCasCommonMethods.GetGainSlewDspWord(GainSlewDown_dB_per_s, SampleRateHz);
		}

		private IEnumerable<long> GetWords8To10LoudDetect()
		{
			// The loud-detect threshold is first turned from a percentage into a number of
			// channels. It uses EffectiveNumberOfChannels, so the count follows the channel layout
			// when one is given.
			yield return EzairoCommonMethods.RoundAndMaskDspWord((decimal)CasPropertiesInterpreter.GetLoudDetectThresholdNumberOfChannels(LoudDetectEnabled, LoudDetectThresholdPercentOfChannels, EffectiveNumberOfChannels, NumberOfFftBins));
			// The loud-detect slews reuse the gain slew encoding, up before down.
			yield return EzairoCasCommonMethods.GetGainSlewDspWord(LoudDetectSlewUp_dB_per_s, SampleRateHz);
			yield return EzairoCasCommonMethods.GetGainSlewDspWord(LoudDetectSlewDown_dB_per_s, SampleRateHz);
		}

		private IEnumerable<long> GetWords11To12Wap()
		{
			if (!WapIsSupported)
			{
				// Two zero words hold the WAP positions when WAP is not supported.
				yield return 0L;
				yield return 0L;
				yield break;
			}

			yield return EzairoCasCommonMethods.GetOutputMagnitudeScaledDspWord(SnrThreshold_dB.Value);
			// Example: an adaption time of 2 s and an update rate of 1000 give 8388608 / 2000 =
			// 4194.304 before RoundAndMaskDspWord. A zero product would make the decimal division
			// throw DivideByZeroException.
			yield return EzairoCommonMethods.RoundAndMaskDspWord(8388608m / (AdaptionTime_s.Value * EzairoCasCommonMethods.UpdateRate(SampleRateHz)));
		}

		private IEnumerable<long> GetWords13To15Channels()
		{
			if (!ChannelsAreSupported)
			{
				yield return 0L;
				yield return 0L;
				yield return 0L;
				yield break;
			}

			// These are the total, single-bin and multi-bin channel counts, in that order.
			yield return ChannelsInterpreter.NumberOfChannels;
			yield return ChannelsInterpreter.NumberOfSingleBinChannels;
			yield return ChannelsInterpreter.NumberOfMultiBinChannels;
		}
	}
}
