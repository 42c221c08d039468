/*
 * Converts AGCO threshold and attack/release time constants into the fixed-point words of a
 * 16-word submit sub-command, scaled by the sample rate. Validate checks the user-facing ranges
 * and throws InvalidOperationException. GetSubmitSubCommand does not call it, so callers validate
 * first. Unlike the AFS command, all four words are sent whether or not the module is enabled.
 */
using System;
using System.Collections.Generic;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.AGCO
{
	class EzairoAgcoCalculator
	{
		private const int AgcoSubmitCommandId = 8389506;

		public EzairoAgcoCalculator(
			decimal sampleRateHz,
			bool enabled,
			int threshold_dBFS,
			decimal attackTimeConstantms,
			decimal releaseTimeConstantms
		)
		{
			SampleRateHz = sampleRateHz;
			Enabled = enabled;
			Threshold_dBFS = threshold_dBFS;
			AttackTimeConstantms = attackTimeConstantms;
			ReleaseTimeConstantms = releaseTimeConstantms;
		}

		decimal SampleRateHz { get; set; }
		private bool Enabled { get; set; }
		private int Threshold_dBFS { get; set; }
		private decimal AttackTimeConstantms { get; set; }
		private decimal ReleaseTimeConstantms { get; set; }


		public void Validate()
		{
			ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("Threshold", "dBFS", Threshold_dBFS, -30, 0);
			ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("AttackTimeConstant", "ms", AttackTimeConstantms, 0.1m, 250.0m);
			ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("ReleaseTimeConstant", "ms", ReleaseTimeConstantms, 0.1m, 250.0m);
		}

		public AgcoSubCommand GetSubmitSubCommand()
		{
			var data= new[]
			{
				GetWord0Enabled(),
				GetWord1Threshold(),
				GetWord2AttackTimeConstant(),
				GetWord3ReleaseTimeConstant()
			}.PadOrTruncate(16, 0L);

			return new AgcoSubCommand(AgcoSubmitCommandId, data);
		}

		long GetWord0Enabled()
		{
			return Enabled ? 1 : 0;
		}

		long GetWord1Threshold()
		{
			// Fixed-point scaling: -3 dBFS gives 65536 * (-39.12) / 6.02, about -425875.
			decimal dividend = 65536.0m * ((decimal)Threshold_dBFS - 36.12m);
			decimal divisor = 6.02m;

			decimal threshold = dividend / divisor;

			// Clipping keeps the value in signed 24-bit range, and the mask stores it as 24-bit
			// two's complement, e.g. -425875 becomes 16351341. Thresholds in the validated -30..0
			// range never reach the clip limits.
			return (int)(threshold.StandardRound().ClipToLimits(-8388608, 0)) & 0xffffff;
		}

		long GetWord2AttackTimeConstant()
		{
			return CalculateTimeConstantWord(AttackTimeConstantms);
		}

		long GetWord3ReleaseTimeConstant()
		{
			return CalculateTimeConstantWord(ReleaseTimeConstantms);
		}
		long CalculateTimeConstantWord(decimal timeConstantms)
		{
			double sampleRate = (double) SampleRateHz;
			double tcinms = (double) timeConstantms;

			// Coefficient 8388608 * (1 - exp(-16000 / fs / tc)) is computed in double, then
			// rounded and clipped to 0..8388607. For example, 16000 Hz and 3 ms give about
			// 2377910.
			return (int)((decimal)(((double)8388608 * (1 - Math.Exp(-16000 / sampleRate / tcinms)))
						.StandardRound()))
						.ClipToLimits(0, 8388607);
		}

		public class AgcoSubCommand
		{
			public AgcoSubCommand(int commandId, IEnumerable<long> data)
			{
				CommandId = commandId;
				Data = data;
			}

			public int CommandId { get; private set; }
			public IEnumerable<long> Data { get; private set; }
		}
	}
}
