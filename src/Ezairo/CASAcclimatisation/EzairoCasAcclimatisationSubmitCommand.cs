/*
 * Turns the acclimatisation settings into the command id and ten data words that the write action
 * sends to the device. Validate must run first. It rejects durations and gains outside their
 * ranges, and durations too long for the 24-bit step at the current logging interval.
 * CreateSubmitCommandData divides by the total duration, so a total of 0 would throw a
 * DivideByZeroException. Durations become a per-interval step and a current level, both on a 2^23
 * scale. Gains become 24-bit DSP values, and the FFT bins are split into low, mid and high band
 * counts.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.CASAcclimatisation
{
    using System;
    using System.Collections.Generic;

    using TorreVik.Eulear.Utilities;

    internal class EzairoCasAcclimatisationSubmitCommand
    {
		public EzairoCasAcclimatisationSubmitCommand(int numFftBins, decimal sampleRate, int loggingIntervalSeconds, bool enabled, bool freezeAcclimatisation, int totalDurationSeconds, int remainingTimeSeconds, int initialGainDeltaForLowFreqChannelsDb, int initialGainDeltaForMediumFreqChannelsDb, int initialGainDeltaForHighFreqChannelsDb)
		{
			NumFftBins = numFftBins;
			SampleRateHz = sampleRate;
			LoggingIntervalSeconds = loggingIntervalSeconds;
			Enabled = enabled;
			FreezeAcclimatisation = freezeAcclimatisation;
			TotalDurationInSeconds = totalDurationSeconds;
			RemainingTimeInSeconds = remainingTimeSeconds;
			InitialGainDeltaForLowFreqChannelsDb = initialGainDeltaForLowFreqChannelsDb;
			InitialGainDeltaForMediumFreqChannelsDb = initialGainDeltaForMediumFreqChannelsDb;
			InitialGainDeltaForHighFreqChannelsDb = initialGainDeltaForHighFreqChannelsDb;
		}

		private int NumFftBins { get; set; }
		private decimal SampleRateHz { get; set; }
		private int LoggingIntervalSeconds { get; set; }
		private bool Enabled { get; set; }
		private bool FreezeAcclimatisation { get; set; }
		private int TotalDurationInSeconds { get; set; }
		private int RemainingTimeInSeconds { get; set; }
		private int InitialGainDeltaForLowFreqChannelsDb { get; set; }
		private int InitialGainDeltaForMediumFreqChannelsDb { get; set; }
		private int InitialGainDeltaForHighFreqChannelsDb { get; set; }

		public void Validate()
		{
			// A total of at least 1 s keeps the divisions in the step size and level away from
			// zero. Gain deltas may be 0 or negative, down to -60 dB.
			ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("TotalDuration", "s", TotalDurationInSeconds, 1, int.MaxValue);
			ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("RemainingTime", "s", RemainingTimeInSeconds, 0, int.MaxValue);
			ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("LowFrequencyChannelsInitialGainDelta", "dB", InitialGainDeltaForLowFreqChannelsDb, -60, 0);
			ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("MediumFrequencyChannelsInitialGainDelta", "dB", InitialGainDeltaForMediumFreqChannelsDb, -60, 0);
			ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("HighFrequencyChannelsInitialGainDelta", "dB", InitialGainDeltaForHighFreqChannelsDb, -60, 0);
			// Capping each duration at interval × 8388607 keeps the unclipped step, 8388608 ×
			// interval / total, above 1. The clip to a minimum of 1 therefore never shortens the
			// requested total duration.
			RaiseIfDurationsCannotBeAchievedWithCurrentLoggingInterval();
			// Remaining time no greater than total keeps the elapsed time, and so the current
			// level, from going negative.
			RaiseIfRemainingTimeIsGreaterThanTotalDuration();
		}

		public CasAcclimatisationSubmitCommandData CreateSubmitCommandData(int baseCommandNumber)
	    {
			var channelCounts = ChannelCounts.Create(SampleRateHz, NumFftBins);
			// Each word's position is what the device receives, in this order: enable, step,
			// level, freeze, three band bin counts, three gains. Reordering the list changes the
			// meaning of every word after the change.
			var data = new List<int>
			{
				Enabled ? 1 : 0,
				GetAcclimatisationStepSize(),
				GetCurrentAcclimatisationLevel(),
				FreezeAcclimatisation ? 1 : 0,
				channelCounts.NumBinsLow,
				channelCounts.NumBinsMid,
				channelCounts.NumBinsHigh,
				ConvertGainToDspValue(InitialGainDeltaForLowFreqChannelsDb),
				ConvertGainToDspValue(InitialGainDeltaForMediumFreqChannelsDb),
				ConvertGainToDspValue(InitialGainDeltaForHighFreqChannelsDb)
			};
		    // Example: base 65 gives (65 << 4) + 0x800002 = 0x800412, and base 132 gives 0x800842.
		    return new CasAcclimatisationSubmitCommandData((baseCommandNumber << 4) + 0x800002, data);
        }

	    /// <summary>
	    /// This is the step per logging interval on a 2^23 scale. With a 60 s interval and a total
	    /// of 2419200 s, 8388608 × 60 / 2419200 ≈ 208.05, which the cast truncates to 208.
	    /// </summary>
	    private int GetAcclimatisationStepSize()
	    {
		    return (int)CommonMath.ClipToLimits(8388608m * LoggingIntervalSeconds / TotalDurationInSeconds,
			    1, 8388607);
	    }

	    /// <summary>
	    /// This is the elapsed fraction on a 2^23 scale. Remaining equal to total gives 0, and half
	    /// remaining gives 4194304. Remaining 0 gives 8388608, which is clipped to 8388607 so it
	    /// fits a 24-bit signed word.
	    /// </summary>
	    private int GetCurrentAcclimatisationLevel()
		{
			return (int)CommonMath.ClipToLimits(8388608m * (TotalDurationInSeconds - RemainingTimeInSeconds) / (decimal)TotalDurationInSeconds, 0, 8388607);
		}

		private void RaiseIfDurationsCannotBeAchievedWithCurrentLoggingInterval()
		{
			RaiseIfDurationIsNotInRange("Total Duration", TotalDurationInSeconds);
			RaiseIfDurationIsNotInRange("Remaining Time", RemainingTimeInSeconds);
		}

		/// <summary>
		/// The limit is computed as a double so that interval × 8388607 cannot overflow int. For
		/// example, a 60 s interval allows up to 503316420 s.
		/// </summary>
		private void RaiseIfDurationIsNotInRange(string propertyName, int desiredTimeInSecs)
		{
			double maxValue = LoggingIntervalSeconds * 8388607.0;
			if (desiredTimeInSecs <= maxValue)
			{
				return;
			}
			var timeSpan = TimeSpan.FromSeconds(desiredTimeInSecs);
			var maxTimeSpan = TimeSpan.FromSeconds(maxValue);
			throw new InvalidOperationException(string.Format("The {0} ({1:dd\\.hh\\:mm\\:ss} days) is too large. The maximum value is {2:dd\\.hh\\:mm\\:ss} days for a logging interval of {3} seconds.", propertyName, timeSpan, maxTimeSpan, LoggingIntervalSeconds));
		}
		private void RaiseIfRemainingTimeIsGreaterThanTotalDuration()
		{
			if (RemainingTimeInSeconds <= TotalDurationInSeconds)
			{
				return;
			}
			var remainingTimeSpan = TimeSpan.FromSeconds(RemainingTimeInSeconds);
			var totalDurationTimeSpan = TimeSpan.FromSeconds(TotalDurationInSeconds);
			throw new InvalidOperationException(string.Format("The Remaining Time ({0:dd\\:hh\\:mm\\:ss} days) cannot be larger than the Total Duration ({1:dd\\:hh\\:mm\\:ss} days).", remainingTimeSpan, totalDurationTimeSpan));
		}

		/// <summary>
		/// With Validate's -60..0 dB range, the rounded results lie between -1306365 and 0, well
		/// inside the 24-bit signed range. The mask therefore only turns negative values into their
		/// 24-bit form.
		/// </summary>
		private static int ConvertGainToDspValue(int gain)
		{
			// Gain in dB becomes a value with 65536 per 3.01 dB, masked to 24-bit two's
			// complement; -1 dB gives round(-21772.7) = -21773, sent as 0xFFAAF3.
			return (CommonMath.StandardRound(gain * 65536 / 3.01) & 0xffffff);
		}

		/// <summary>
		/// Splits the FFT bins at the 500 Hz and 1250 Hz bins. Low covers bins 0 through the 500 Hz
		/// bin, mid covers the bins after it up to the 1250 Hz bin, and high covers the rest up to
		/// the last bin. The three counts therefore always sum to NumberOfBins.
		/// </summary>
		private class ChannelCounts
	    {
		    private const int LowFreqChannelsUpperBoundary = 500;
		    private const int MediumFreqChannelsUpperBoundary = 1250;

		    public int NumBinsHigh { get; private set; }
		    public int NumBinsMid { get; private set; }
		    public int NumBinsLow { get; private set; }

		    public static ChannelCounts Create(decimal sampleRateHz, int numFftBins)
		    {
			    var fftBins = new FftBins(sampleRateHz, numFftBins);
			    var binIndexForLowFreqChannelsBoundary = fftBins.GetBinForFrequency(LowFreqChannelsUpperBoundary);
			    var binIndexForMediumFreqChannelsBoundary = fftBins.GetBinForFrequency(MediumFreqChannelsUpperBoundary);
			    var binIndexForHighFreqChannelsBoundary = fftBins.NumberOfBins - 1;

			    return new ChannelCounts
			    {
				    NumBinsLow = binIndexForLowFreqChannelsBoundary + 1,
				    NumBinsMid = binIndexForMediumFreqChannelsBoundary - binIndexForLowFreqChannelsBoundary,
				    NumBinsHigh = binIndexForHighFreqChannelsBoundary - binIndexForMediumFreqChannelsBoundary
			    };
			}
	    }

		/// <summary>
		/// Pairs the computed command id with the ten data words. The write action sends Data after
		/// widening each word to long.
		/// </summary>
		public class CasAcclimatisationSubmitCommandData
		{
			public CasAcclimatisationSubmitCommandData(int commandId, IEnumerable<int> data)
			{
				CommandId = commandId;
				Data = data;
			}

			public int CommandId { get; private set; }
			public IEnumerable<int> Data { get; private set; }
		}
	}
}
