/*
 * Validates a full set of WDRC fitting parameters when the object is built, then turns them into
 * an ordered list of sub-commands. Each sub-command pairs a command code with a sequence of packed
 * 24-bit words. The constructor stores every array and builds a ChannelStartBinsInterpreter from
 * the bin count and start bins, then runs all checks, so any inconsistency throws
 * InvalidOperationException before GetSubmitSubCommands can run. Per-bin calibration and
 * gain-adjust arrays are collapsed to per-channel values through the interpreter and combined with
 * the FFT gain. The results are rounded, clipped to signed 8 bits and packed three 8-bit or four
 * 6-bit values per word.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyInterpreters;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.WDRC
{
	internal class EzairoWdrcCalculator
	{
		/// <summary>
		/// Static and shared by every instance; each packing call asks it for its own packer
		/// instead of keeping one in a field.
		/// </summary>
		private static readonly VariableBitValuePackerFactory bitPackerFactory = VariableBitValuePackerFactory.LegacyInstance;
		
		private FftBins FftBins { get; set; }
		/// <summary>
		/// Derived from ExpanderAttacks; validation forces every per-channel array to have
		/// StartBins.Length entries, so after construction this is the channel count.
		/// </summary>
		private int NumChannels => ExpanderAttacks.Length;
		/// <summary>
		/// Reads channel 0 only; validation guarantees at least one channel and the same knee-point
		/// count in every channel before anything relies on this.
		/// </summary>
		private int NumKneePointsPerChannel => InputKneePointThresholds[0].Length;
		private int[] InputCal { get; set; }
		private int[] OutputCal { get; set; }
		private int[] GainAdjusts { get; set; }
		private bool OutputLimitingEnabled { get; set; }
		private int[] BinGains { get; set; }
		private int[] StartBins { get; set; }
		private int[] ExpanderAttacks { get; set; }
		private int[] ExpanderReleases { get; set; }
		private decimal[] ExpanderCompressionRatios { get; set; }
		/// <summary>
		/// Jagged arrays such as this one are indexed [channel][kneePoint].
		/// </summary>
		private int[][] InputKneePointThresholds { get; set; }
		private int[][] InputKneePointAttacks { get; set; }
		private int[][] InputKneePointReleases { get; set; }
		private decimal[][] InputKneePointCompressionRatios { get; set; }
		private int[] OutputLimitingKneePointThresholds { get; set; }
		private int[] OutputLimitingKneePointAttacks { get; set; }
		private int[] OutputLimitingKneePointReleases { get; set; }
		private decimal[] OutputLimitingKneePointCompressionRatios { get; set; }
		private ChannelStartBinsInterpreter ChannelStartBinsInterpreter { get; set; }

		private const string UnitsMilliseconds = "ms";
		private const string UnitsdB = "dB";
		private const string UnitsdBSPL = "dB SPL";

		/// <summary>
		/// Every property is assigned before validation because the checks read the properties
		/// rather than the parameters.
		/// </summary>
		public EzairoWdrcCalculator(FftBins fftBins,

			int[] inputCal,
			int[] outputCal,
			int[] gainAdjusts,

			bool outputLimitingEnabled,
			int[] binGains,
			int[] startBins,
			int[] expanderAttacks,
			int[] expanderReleases,
			decimal[] expanderCompressionRatios,
			int[][] inputKneePointThresholds,
			int[][] inputKneePointAttacks,
			int[][] inputKneePointReleases,
			decimal[][] inputKneePointCompressionRatios,
			int[] outputLimitingKneePointThresholds,
			int[] outputLimitingKneePointAttacks,
			int[] outputLimitingKneePointReleases,
			decimal[] outputLimitingKneePointCompressionRatios)
		{
			FftBins = fftBins;

			InputCal = inputCal;
			OutputCal = outputCal;
			GainAdjusts = gainAdjusts;

			OutputLimitingEnabled = outputLimitingEnabled;
			BinGains = binGains;
			StartBins = startBins;
			ExpanderAttacks = expanderAttacks;
			ExpanderReleases = expanderReleases;
			ExpanderCompressionRatios = expanderCompressionRatios;
			InputKneePointThresholds = inputKneePointThresholds;
			InputKneePointAttacks = inputKneePointAttacks;
			InputKneePointReleases = inputKneePointReleases;
			InputKneePointCompressionRatios = inputKneePointCompressionRatios;
			OutputLimitingKneePointThresholds = outputLimitingKneePointThresholds;
			OutputLimitingKneePointAttacks = outputLimitingKneePointAttacks;
			OutputLimitingKneePointReleases = outputLimitingKneePointReleases;
			OutputLimitingKneePointCompressionRatios = outputLimitingKneePointCompressionRatios;

			// Built before validation because ThrowIfStartBinsInvalid delegates to this
			// interpreter, and the threshold and bin-width sub-commands depend on it later.
			ChannelStartBinsInterpreter = new ChannelStartBinsInterpreter(fftBins.NumberOfBins, startBins);

			ThrowIfParametersInvalid();
		}

		/// <summary>
		/// Returns 7 sub-commands in fixed order, or 11 when output limiting is enabled; the order
		/// of the list is the order the sub-commands are sent.
		/// </summary>
		public IEnumerable<WdrcSubmitSubCommand> GetSubmitSubCommands()
		{
			List<WdrcSubmitSubCommand> wdrcSubmitSubCommands = new List<WdrcSubmitSubCommand>
			{
				new WdrcSubmitSubCommand(0x8000B2, GetSubCommand0ControlWords()),
				new WdrcSubmitSubCommand(0x8010B2, GetSubCommand1MultiBinChannelBinWidthWords()),
				new WdrcSubmitSubCommand(0x8020B2, GetSubCommand2InputKneePointThresholdWords()),
				new WdrcSubmitSubCommand(0x8030B2, GetSubCommand3InputKneePointAttackWords()),
				new WdrcSubmitSubCommand(0x8040B2, GetSubCommand4InputKneePointReleaseWords()),
				new WdrcSubmitSubCommand(0x8050B2, GetSubCommand5InputKneePointCompressionRatioWords()),
				new WdrcSubmitSubCommand(0x8060B2, GetSubCommand6BinGainWords()),
			};

			// The output-limiting arrays are validated in the constructor even when this flag is
			// false; they are only turned into words when it is true.
			if (OutputLimitingEnabled)
			{
				wdrcSubmitSubCommands.Add(new WdrcSubmitSubCommand(0x8070B2, GetSubCommand7OutputKneePointThresholdWords()));
				wdrcSubmitSubCommands.Add(new WdrcSubmitSubCommand(0x8080B2, GetSubCommand8OutputKneePointAttackWords()));
				wdrcSubmitSubCommands.Add(new WdrcSubmitSubCommand(0x8090B2, GetSubCommand9OutputKneePointReleaseWords()));
				wdrcSubmitSubCommands.Add(new WdrcSubmitSubCommand(0x80A0B2, GetSubCommand10OutputKneePointCompressionRatioWords()));
			}

			return wdrcSubmitSubCommands;
		}

		/// <summary>
		/// These words are sent unpacked, one value per word. The knee-point count is sent plus one
		/// because sub-commands 3 to 5 emit one expander value and then the knee-point values for
		/// each channel. With 3 knee points that makes 4 values per channel.
		/// </summary>
		private IEnumerable<long> GetSubCommand0ControlWords()
		{
			int singleChannels = ChannelStartBinsInterpreter.NumberOfSingleBinChannels;
			int multiChannels = ChannelStartBinsInterpreter.NumberOfMultiBinChannels;

			return new long[]
			{
				1, // WDRC_ENABLE
				NumChannels,
				singleChannels,
				multiChannels,
				NumKneePointsPerChannel + 1,
				OutputLimitingEnabled ? 1 : 0,
			};
		}

		/// <summary>
		/// Skipping singleChannels entries relies on single-bin channels coming first in
		/// NumberOfBinsPerChannel. Each width is stored minus one, so a width of 64 fits the 6-bit
		/// field as 63. The sequence is requested at Math.Max(multiChannels, 64) entries. For
		/// example, widths 4, 4 and 8 become 3, 3 and 7 before sizing, and 64 six-bit values pack
		/// four per word into 16 words.
		/// </summary>
		private IEnumerable<long> GetSubCommand1MultiBinChannelBinWidthWords()
		{
			int singleChannels = ChannelStartBinsInterpreter.NumberOfSingleBinChannels;
			int multiChannels = ChannelStartBinsInterpreter.NumberOfMultiBinChannels;

			return Pack4ValuesPer24BitWord(ChannelStartBinsInterpreter.NumberOfBinsPerChannel
				.Skip(singleChannels)
				.Select(x => x - 1)
				.PadOrTruncate(Math.Max(multiChannels, 64), 1));
		}
		
		/// <summary>
		/// Converts each knee-point threshold from dB SPL into the value written here. The formula
		/// is fftGain + threshold + (channel input cal − channel gain adjust), rounded and clipped
		/// to −128..127. For example, with fftGain 10, a threshold of 50, an input cal of 20 and a
		/// gain adjust of 5, the result is 10 + 50 + 15 = 75. Values are emitted channel by
		/// channel, with all knee points of one channel before the next.
		/// </summary>
		private IEnumerable<long> GetSubCommand2InputKneePointThresholdWords()
		{
			decimal fftGain = CalculateFftGain();

			var thresholds = new List<int>();

			// Both arrays have one entry per bin, which the constructor checked; they are
			// collapsed to one value per channel so they can be indexed by ch below.
			decimal[] channelInputCal = ChannelStartBinsInterpreter.BinsToChannelsByAverage(InputCal.Select(x => (decimal)x)).ToArray();
			decimal[] channelGainAdjust = ChannelStartBinsInterpreter.BinsToChannelsByAverage(GainAdjusts.Select(x => (decimal)x)).ToArray();

			for (int ch = 0; ch < NumChannels; ch++)
			{
				decimal gainAdjustResult = channelInputCal[ch] - channelGainAdjust[ch];

				foreach (int t in InputKneePointThresholds[ch])
				{
					thresholds.Add(RoundAndClipToSigned8BitValue(fftGain + t + gainAdjustResult));
				}
			}

			return Pack3ValuesPer24BitWord(thresholds);
		}

		/// <summary>
		/// Attack times are sent as time-constant table indices, not as milliseconds; each channel
		/// contributes its expander entry first and then its knee-point entries.
		/// </summary>
		private IEnumerable<long> GetSubCommand3InputKneePointAttackWords()
		{
			return CombineAndPackChannelAndKneePointValues(
				ch => WdrcTimeConstantTable.GetTableIndex(ExpanderAttacks[ch]),
				(ch, kp) => WdrcTimeConstantTable.GetTableIndex(InputKneePointAttacks[ch][kp]));
		}

		private IEnumerable<long> GetSubCommand4InputKneePointReleaseWords()
		{
			return CombineAndPackChannelAndKneePointValues(
				ch => WdrcTimeConstantTable.GetTableIndex(ExpanderReleases[ch]),
				(ch, kp) => WdrcTimeConstantTable.GetTableIndex(InputKneePointReleases[ch][kp]));
		}

		/// <summary>
		/// The same ratio table serves expander ratios (validated 0.2 to 1) and knee-point ratios
		/// (validated 1 to 20).
		/// </summary>
		private IEnumerable<long> GetSubCommand5InputKneePointCompressionRatioWords()
		{
			return CombineAndPackChannelAndKneePointValues(
				ch => WdrcCompressionRatioTable.GetTableIndex(ExpanderCompressionRatios[ch]),
				(ch, kp) => WdrcCompressionRatioTable.GetTableIndex(InputKneePointCompressionRatios[ch][kp]));
		}

		/// <summary>
		/// Works per bin, not per channel, using gain − outputCal − (inputCal − gainAdjust). For
		/// example, a gain of 30 with an output cal of 10, an input cal of 20 and a gain adjust of
		/// 5 gives 30 − 10 − 15 = 5. Index i is valid for all four arrays because each was checked
		/// to have NumberOfBins entries.
		/// </summary>
		private IEnumerable<long> GetSubCommand6BinGainWords()
		{
			return Pack3ValuesPer24BitWord(BinGains.Select((x, i) => RoundAndClipToSigned8BitValue(x - OutputCal[i] - (InputCal[i] - GainAdjusts[i]))));
		}

		/// <summary>
		/// Gives one value per channel: threshold − channel output cal + fftGain. For example, 100
		/// − 90 + 10 = 20. Thresholds may be up to 157 dB SPL, so a low output cal can push the
		/// result past 127, which is then clipped.
		/// </summary>
		private IEnumerable<long> GetSubCommand7OutputKneePointThresholdWords()
		{
			decimal fftGain = CalculateFftGain();

			var thresholds = new List<int>();

			decimal[] channelOutputCal = ChannelStartBinsInterpreter.BinsToChannelsByAverage(OutputCal.Select(x => (decimal)x)).ToArray();

			for (int ch = 0; ch < NumChannels; ch++)
			{
				thresholds.Add(RoundAndClipToSigned8BitValue(OutputLimitingKneePointThresholds[ch] - channelOutputCal[ch] + fftGain));
			}

			return Pack3ValuesPer24BitWord(thresholds);
		}

		private IEnumerable<long> GetSubCommand8OutputKneePointAttackWords()
		{
			// One table index per channel, packed three per word.
			return Pack3ValuesPer24BitWord(OutputLimitingKneePointAttacks.Select(x => WdrcTimeConstantTable.GetTableIndex(x)));
		}

		private IEnumerable<long> GetSubCommand9OutputKneePointReleaseWords()
		{
			return Pack3ValuesPer24BitWord(OutputLimitingKneePointReleases.Select(x => WdrcTimeConstantTable.GetTableIndex(x)));
		}

		private IEnumerable<long> GetSubCommand10OutputKneePointCompressionRatioWords()
		{
			return Pack3ValuesPer24BitWord(OutputLimitingKneePointCompressionRatios.Select(WdrcCompressionRatioTable.GetTableIndex));
		}

		/// <summary>
		/// Shared by the input and output threshold sub-commands; being virtual, a derived class
		/// can supply a different gain.
		/// </summary>
		protected virtual decimal CalculateFftGain()
		{
			return EzairoCommonMethods.GetFftGainFor(FftBins.NumberOfBins);
		}

		/// <summary>
		/// Rounds to zero decimal places first and clips second, so 127.6 becomes 128 and then 127,
		/// and −200 becomes −128. The int cast therefore always receives a value in range.
		/// </summary>
		private static int RoundAndClipToSigned8BitValue(decimal valueToRoundAndClip)
		{
			return (int) (CommonMath.ClipToLimits(CommonMath.StandardRound(valueToRoundAndClip, 0), -128, 127));
		}

		private static IEnumerable<long> Pack3ValuesPer24BitWord(IEnumerable<int> valuesToPack)
		{
			return PackInto24BitWords(valuesToPack, 8);
		}

		private static IEnumerable<long> Pack4ValuesPer24BitWord(IEnumerable<int> valuesToPack)
		{
			return PackInto24BitWords(valuesToPack, 6);
		}

		/// <summary>
		/// Values are added in sequence order at the given bit width, and the packer's contents are
		/// then read out as 24-bit words.
		/// </summary>
		private static IEnumerable<long> PackInto24BitWords(IEnumerable<int> sourceValues, int sourceBitSize)
		{
			IVariableBitValuesPacker packer = bitPackerFactory.GetPacker(true);

			foreach (int value in sourceValues)
			{
				packer.AddValue(value, sourceBitSize);
			}

			return packer.GetPackedDataAsLongs(24);
		}

		/// <summary>
		/// Each getter maps indices to an already-converted table index, so the combiner stays
		/// independent of which quantity is being packed.
		/// </summary>
		private delegate int ChannelValueGetter(int channelIndex);
		private delegate int KneePointValueGetter(int channelIndex, int kneePointIndex);

		/// <summary>
		/// Produces values in the order ch0 expander, ch0 kp0 to kpN−1, ch1 expander, and so on.
		/// For example, 2 channels with 3 knee points give 8 values.
		/// </summary>
		private IEnumerable<long> CombineAndPackChannelAndKneePointValues(ChannelValueGetter channelValueGetter, KneePointValueGetter kneePointValueGetter)
		{
			var valuesToPack = new List<int>();

			for (int ch = 0; ch < NumChannels; ch++)
			{
				valuesToPack.Add(channelValueGetter(ch));

				for (int kp = 0; kp < NumKneePointsPerChannel; kp++)
				{
					valuesToPack.Add(kneePointValueGetter(ch, kp));
				}
			}
			
			return Pack3ValuesPer24BitWord(valuesToPack);
		}

		/// <summary>
		/// Bin and calibration lengths are checked first; channel checks come after, in their own
		/// required order.
		/// </summary>
		private void ThrowIfParametersInvalid()
		{
			ThrowIfBinGainsInvalid();
			ThrowIfCalibrationInvalid();
			ThrowIfChannelsInvalid();
		}

		/// <summary>
		/// The doubled braces survive interpolation as {0} and {1} placeholders, which
		/// string.Format then fills with the actual length and bin count.
		/// </summary>
		private void ThrowIfLengthDoesNotMatchNumBins(int[] values, string name)
		{
			if (values.Length != FftBins.NumberOfBins)
			{
				throw new InvalidOperationException(string.Format($"{name} length ({{0}}) does not match the number of bins ({{1}})", values.Length, FftBins.NumberOfBins));
			}
		}

		private void ThrowIfBinGainsInvalid()
		{
			ThrowIfLengthDoesNotMatchNumBins(BinGains, "WDRC bin gains");
			// The length is checked first so that a wrong-sized array is reported as a length
			// error rather than a range error.
			ExceptionMethods.ThrowInvalidOperationIfAnyOutOfRange(BinGains, -27, 100, UnitsdB, "WDRC bin gains");
		}

		private void ThrowIfCalibrationInvalid()
		{
			ThrowIfLengthDoesNotMatchNumBins(InputCal, "Input cal");
			ThrowIfLengthDoesNotMatchNumBins(OutputCal, "Output cal");
			ThrowIfLengthDoesNotMatchNumBins(GainAdjusts, "Gain adjusts");
		}

		/// <summary>
		/// Order matters here. The range loop indexes per-channel arrays by NumChannels, so lengths
		/// must be consistent first. Start bins are range-checked before the interpreter validates
		/// them. Thresholds are range-checked before their ordering is checked.
		/// </summary>
		private void ThrowIfChannelsInvalid()
		{
			ThrowIfChannelOrKneePointLengthsInvalid();
			ThrowIfAnyChannelOrKneePointValuesOutOfRange();
			ThrowIfStartBinsInvalid();
			ThrowIfKneePointThresholdsInvalid();
		}

		/// <summary>
		/// The output-limiting arrays must also have one entry per channel, whether or not output
		/// limiting is enabled. With zero channels and all arrays empty, the consistency check
		/// passes and the count check throws. The knee-point count is read from channel 0 only
		/// after at least one channel is known to exist.
		/// </summary>
		private void ThrowIfChannelOrKneePointLengthsInvalid()
		{
			int numChannelsFound = StartBins.Length;

			bool channelLengthsAreConsistent = true;
			channelLengthsAreConsistent &= numChannelsFound == ExpanderAttacks.Length;
			channelLengthsAreConsistent &= numChannelsFound == ExpanderReleases.Length;
			channelLengthsAreConsistent &= numChannelsFound == ExpanderCompressionRatios.Length;
			channelLengthsAreConsistent &= numChannelsFound == InputKneePointThresholds.Length;
			channelLengthsAreConsistent &= numChannelsFound == InputKneePointAttacks.Length;
			channelLengthsAreConsistent &= numChannelsFound == InputKneePointReleases.Length;
			channelLengthsAreConsistent &= numChannelsFound == InputKneePointCompressionRatios.Length;

			channelLengthsAreConsistent &= numChannelsFound == OutputLimitingKneePointThresholds.Length;
			channelLengthsAreConsistent &= numChannelsFound == OutputLimitingKneePointAttacks.Length;
			channelLengthsAreConsistent &= numChannelsFound == OutputLimitingKneePointReleases.Length;
			channelLengthsAreConsistent &= numChannelsFound == OutputLimitingKneePointCompressionRatios.Length;

			if (!channelLengthsAreConsistent)
			{
				throw new InvalidOperationException("Inconsistent lengths for WDRC channel data");
			}

			if (numChannelsFound < 1)
			{
				throw new InvalidOperationException("Invalid number of WDRC channels. Must have at least 1 channel");
			}

			// All four knee-point arrays of every channel must match channel 0's length. Zero knee
			// points everywhere is consistent but is still rejected below.
			int numKneePointsPerChannel = InputKneePointThresholds[0].Length;
			bool kneePointLengthsAreConsistent = true;

			for (int ch = 0; ch < numChannelsFound; ch++)
			{
				kneePointLengthsAreConsistent &= numKneePointsPerChannel == InputKneePointThresholds[ch].Length;
				kneePointLengthsAreConsistent &= numKneePointsPerChannel == InputKneePointAttacks[ch].Length;
				kneePointLengthsAreConsistent &= numKneePointsPerChannel == InputKneePointReleases[ch].Length;
				kneePointLengthsAreConsistent &= numKneePointsPerChannel == InputKneePointCompressionRatios[ch].Length;
			}

			if (!kneePointLengthsAreConsistent)
			{
				throw new InvalidOperationException("Inconsistent lengths for WDRC kneePoints data");
			}

			if (numKneePointsPerChannel < 1)
			{
				throw new InvalidOperationException("Invalid number of WDRC kneePoints. Must have at least 1 kneePoint per channel");
			}
		}

		/// <summary>
		/// The channel name carries the index, so an error reads, for example, "WDRC channel 2
		/// kneePoint attacks". Expander ratios are limited to 0.2 to 1, while knee-point and
		/// output-limiting ratios are limited to 1 to 20.
		/// </summary>
		private void ThrowIfAnyChannelOrKneePointValuesOutOfRange()
		{
			ExceptionMethods.ThrowInvalidOperationIfAnyOutOfRange(StartBins, 0, FftBins.NumberOfBins-1, string.Empty, "WDRC start bins");
			
			ExceptionMethods.ThrowInvalidOperationIfAnyOutOfRange(ExpanderAttacks, 0, 16000, UnitsMilliseconds, "WDRC expander attacks");
			ExceptionMethods.ThrowInvalidOperationIfAnyOutOfRange(ExpanderReleases, 0, 16000, UnitsMilliseconds, "WDRC expander releases");
			ExceptionMethods.ThrowInvalidOperationIfAnyOutOfRange(ExpanderCompressionRatios, .2m, 1, string.Empty, "WDRC expander compression ratios");

			for (int ch = 0; ch < NumChannels; ch++)
			{
				string channelName = $"WDRC channel {ch} ";

				ExceptionMethods.ThrowInvalidOperationIfAnyOutOfRange(InputKneePointThresholds[ch], 0, 127, UnitsdBSPL, channelName + "kneePoint thresholds");
				ExceptionMethods.ThrowInvalidOperationIfAnyOutOfRange(InputKneePointAttacks[ch], 0, 16000, UnitsMilliseconds, channelName + "kneePoint attacks");
				ExceptionMethods.ThrowInvalidOperationIfAnyOutOfRange(InputKneePointReleases[ch], 0, 16000, UnitsMilliseconds, channelName + "kneePoint releases");
				ExceptionMethods.ThrowInvalidOperationIfAnyOutOfRange(InputKneePointCompressionRatios[ch], 1, 20, string.Empty, channelName + "kneePoint compression ratios");
			}

			ExceptionMethods.ThrowInvalidOperationIfAnyOutOfRange(OutputLimitingKneePointThresholds, 30, 157, UnitsdBSPL, "WDRC output limiting kneePoint thresholds");
			ExceptionMethods.ThrowInvalidOperationIfAnyOutOfRange(OutputLimitingKneePointAttacks , 0, 16000, UnitsMilliseconds, "WDRC output limiting kneePoint attacks");
			ExceptionMethods.ThrowInvalidOperationIfAnyOutOfRange(OutputLimitingKneePointReleases , 0, 16000, UnitsMilliseconds, "WDRC output limiting kneePoint releases");
			ExceptionMethods.ThrowInvalidOperationIfAnyOutOfRange(OutputLimitingKneePointCompressionRatios , 1, 20, string.Empty, "WDRC output limiting kneePoint compression ratios");
		}

		/// <summary>
		/// Start bins were range-checked just before this, so the interpreter only sees indices
		/// from 0 to NumberOfBins − 1.
		/// </summary>
		private void ThrowIfStartBinsInvalid()
		{
			ChannelStartBinsInterpreter.ThrowIfInvalid();
		}

		private void ThrowIfKneePointThresholdsInvalid()
		{
			// thresholds must be >= previous.
			foreach (int[] inputKneePointThresholdsForChannel in InputKneePointThresholds)
			{
				// Starting at 0 means the first threshold only has to be non-negative, which the
				// range check already ensures. For example, 40, 40, 60 passes, while 50, 45
				// throws.
				int prevThreshold = 0;

				foreach (int threshold in inputKneePointThresholdsForChannel)
				{
					if (threshold < prevThreshold)
					{
						throw new InvalidOperationException("Invalid WDRC kneePoint thresholds: " + inputKneePointThresholdsForChannel.ToCommaString() +
						                                    ". WDRC kneePoint thresholds within a channel must be equal to or greater than the previous value");
					}

					prevThreshold = threshold;
				}
			}
		}
		
		/// <summary>
		/// Immutable pair of a command code and its words; SubmitWords holds whatever sequence the
		/// constructor was given.
		/// </summary>
		public class WdrcSubmitSubCommand
		{
			public int Command { get; private set; }
			public IEnumerable<long> SubmitWords { get; private set; }

			public WdrcSubmitSubCommand(int command, IEnumerable<long> submitWords)
			{
				Command = command;
				SubmitWords = submitWords;
			}
		}
	}
}
