/*
 * Turns an enabled flag, a frequency band, a suppression time and a notch mode into integer
 * command words scaled by the sample rate and FFT bin count. Validate checks the band and time
 * against limits derived from those two values. GetSubmitCommandData does not call it, so callers
 * should run Validate first. The command always starts with the enabled word and carries four more
 * words only when enabled, so its data is either one or five words long. DoValidate and
 * AddSubmitWords are virtual so a subclass can change the limits or the words that follow word 0.
 */
using System;
using System.Collections.Generic;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.AFS
{
	class EzairoAfs1Calculator
	{
		public EzairoAfs1Calculator(int numFftBins, decimal sampleRate, bool enabled, int lowFrequency, int highFrequency, int suppressionTimeSeconds, int notchMode)
		{
			NumFftBins = numFftBins;
			SampleRate = sampleRate;
			Enabled = enabled;
			LowFrequency = lowFrequency;
			HighFrequency = highFrequency;
			SuppressionTimeSeconds = suppressionTimeSeconds;
			NotchMode = notchMode;
		}

		int NumFftBins { get; set; }
		decimal SampleRate { get; set; }
		private bool Enabled { get; set; }
		private int LowFrequency { get; set; }
		private int HighFrequency { get; set; }
		private int SuppressionTimeSeconds { get; set; }
		private int NotchMode { get; set; }

		public void Validate()
		{
			DoValidate();
		}
		public AfsSubCommand GetSubmitCommandData()
		{
			var data = new List<long>();

			data.Add(GetWord0Enabled());

			if (Enabled)
			{
				AddSubmitWords(data);
			}

			// Command id is fixed; the data list holds only word 0 when disabled.
			return new AfsSubCommand(8388738, data);
		}

		protected virtual void DoValidate()
		{
			// Width of one bin in Hz, e.g. SampleRate 16000 and 64 bins give 16000 / 2 / 64 = 125,
			// and fmin = 62 by integer division. A zero bin count throws DivideByZeroException
			// here.
			int frequencyResolution = (int)((SampleRate / 2.0M / NumFftBins).StandardRound());
			int fmin = frequencyResolution / 2;

			// Low Frequency
			int LowFrequencyMin = fmin;
			// With the example above: LowFrequency must lie in 62..7875 Hz and HighFrequency in
			// 125..7938 Hz.
			int LowFrequencyMax = (NumFftBins * frequencyResolution) - frequencyResolution;

			// High Frequency
			int HighFrequencyMin = frequencyResolution;
			int HighFrequencyMax = (NumFftBins * frequencyResolution) - fmin;

			ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("LowFrequency", "Hz", LowFrequency, LowFrequencyMin, LowFrequencyMax);
			ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("HighFrequency", "Hz", HighFrequency, HighFrequencyMin, HighFrequencyMax);

			// Requires a gap of at least fmin Hz; a gap that small can still round to zero bins,
			// which GetWord2NumberOfBins rejects separately.
			if ((HighFrequency - LowFrequency) < fmin)
				throw new InvalidOperationException($"HighFrequency ({HighFrequency} Hz) must be greater than LowFrequency ({LowFrequency} Hz) by at least {fmin} Hz");

			ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("SuppressionTime", "seconds", SuppressionTimeSeconds, 1, 255);
		}

		protected virtual void AddSubmitWords(List<long> submitWords)
		{
			submitWords.Add(GetWord1FirstBin());
			submitWords.Add(GetWord2NumberOfBins());
			submitWords.Add(GetWord3SuppressionTime());
			submitWords.Add(GetWord4NotchMode());
		}

		private long GetWord0Enabled()
		{
			return Enabled ? 1 : 0;
		}

		long GetWord1FirstBin()
		{
			// Index of the bin holding LowFrequency, e.g. 2 * 64 * 1000 / 16000 = 8.
			return (long)(((2 * NumFftBins * LowFrequency) / SampleRate).StandardRound());
		}

		long GetWord2NumberOfBins()
		{
			// Band width in bins, e.g. 1000..3000 Hz at 16000 Hz with 64 bins gives 16.
			long numberOfBins = (long)(((2 * NumFftBins * (HighFrequency - LowFrequency)) / SampleRate).StandardRound());
			if (numberOfBins == 0)
				throw new InvalidOperationException($"HighFrequency ({HighFrequency} Hz) and LowFrequency ({LowFrequency} Hz) values are not sufficiently far apart");

			return numberOfBins;
		}

		long GetWord3SuppressionTime()
		{
			// Converts seconds to FFT frames, e.g. 2 s * 16000 / 64 = 500.
			return (long)((SuppressionTimeSeconds * SampleRate) / NumFftBins).StandardRound();
		}

		long GetWord4NotchMode()
		{
			return NotchMode;
		}

		public class AfsSubCommand
		{
			public AfsSubCommand(int commandId, IEnumerable<long> data)
			{
				CommandId = commandId;
				Data = data;
			}

			public int CommandId { get; private set; }
			public IEnumerable<long> Data { get; private set; }
		}

	}
}
