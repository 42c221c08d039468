/*
 * Decodes the ten words read back for CAS acclimatisation into an AcquiredProperties snapshot. The
 * command id is derived from a base command number. The logging interval given at construction is
 * needed to turn the DSP step size into a total duration, which in turn drives the remaining-time
 * estimate. Gains are converted from DSP values to whole decibels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.CASAcclimatisation
{
	internal class EzairoCasAcclimatisationAcquireCommand
	{
		public class AcquiredProperties
		{
			public AcquiredProperties(bool enabled, int totalDurationInSeconds, int remainingTimeInSeconds, bool freezeAcclimatisation, int initialGainDeltaForLowFreqChannelsDb, int initialGainDeltaForMediumFreqChannelsDb, int initialGainDeltaForHighFreqChannelsDb)
			{
				Enabled = enabled;
				TotalDurationInSeconds = totalDurationInSeconds;
				RemainingTimeInSeconds = remainingTimeInSeconds;
				FreezeAcclimatisation = freezeAcclimatisation;
				InitialGainDeltaForLowFreqChannelsDb = initialGainDeltaForLowFreqChannelsDb;
				InitialGainDeltaForMediumFreqChannelsDb = initialGainDeltaForMediumFreqChannelsDb;
				InitialGainDeltaForHighFreqChannelsDb = initialGainDeltaForHighFreqChannelsDb;
			}

			public bool Enabled { get; private set; }
			public int TotalDurationInSeconds { get; private set; }
			public int RemainingTimeInSeconds { get; private set; }
			public bool FreezeAcclimatisation { get; private set; }
			public int InitialGainDeltaForLowFreqChannelsDb { get; private set; }
			public int InitialGainDeltaForMediumFreqChannelsDb { get; private set; }
			public int InitialGainDeltaForHighFreqChannelsDb { get; private set; }
		}

		public EzairoCasAcclimatisationAcquireCommand(int loggingIntervalInSeconds)
		{
			LoggingIntervalInSeconds = loggingIntervalInSeconds;
		}

		private int LoggingIntervalInSeconds { get; set; }

		public int GetCommandId(int baseCommand)
		{
			return 8392706 + (baseCommand << 4);
		}

		public int GetNumberOfWordsToAcquire()
		{
			return 10;
		}

		public AcquiredProperties CreateAcquiredProperties(IEnumerable<int> acquiredData)
		{
			// An input that is already an IList<int> is used as it is; one with fewer than ten
			// entries makes the index reads throw.
			var data = (acquiredData as IList<int>) ?? acquiredData.ToList();

			// Flags count as set only when the word is exactly 1.
			var enabled = data[0] == 1;
			var totalDurationInSeconds = GetTotalDurationInSeconds(data[1]);
			var remainingTimeInSeconds = GetRemainingTimeInSeconds(data[2], totalDurationInSeconds);
			var freezeAcclimatisation = data[3] == 1;
			var initialGainDeltaForLowFreqChannelsDb = ConvertDspValueToGain(data[7]);
			var initialGainDeltaForMediumFreqChannelsDb = ConvertDspValueToGain(data[8]);
			var initialGainDeltaForHighFreqChannelsDb = ConvertDspValueToGain(data[9]);

			return new AcquiredProperties(enabled, totalDurationInSeconds, remainingTimeInSeconds, freezeAcclimatisation, initialGainDeltaForLowFreqChannelsDb, initialGainDeltaForMediumFreqChannelsDb, initialGainDeltaForHighFreqChannelsDb);
		}

		private int GetTotalDurationInSeconds(int dspAcclimatisationStepSize)
		{
			// Example: a 60 s logging interval and a step size of 4194304 give 8388608 * 60 /
			// 4194304 = 120 s. A step of 0 with a positive interval gives infinity, which is
			// clamped to int.MaxValue.
			double durationInSeconds = 8388608.0 * LoggingIntervalInSeconds / dspAcclimatisationStepSize;
			return (int)Math.Min(int.MaxValue, durationInSeconds);
		}

		private static int GetRemainingTimeInSeconds(int dspCurrentAcclimatisationLevel, int totalDurationInSeconds)
		{
			// Levels at or above 8388607 count as finished. Otherwise, with a 120 s total and a
			// level of 4194304, the remaining time is 120 * (1 - 0.5) = 60 s.
			if (dspCurrentAcclimatisationLevel >= 8388607)
			{
				return 0;
			}

			return (int)Math.Round(totalDurationInSeconds * (1.0 - dspCurrentAcclimatisationLevel / 8388608.0), 0);
		}

		private static int ConvertDspValueToGain(int value)
		{
			// A decoded value of 65536 gives 65536 * 3.01 / 65536 = 3.01, which rounds to 3 dB.
			return (int)CommonMath.StandardRound((FixedPointType.S23F0.FixedPointToDecimal(value) * 3.01M / 65536), 0);
		}
	}
}
