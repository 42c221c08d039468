/*
 * Turns the ADRO slew rates and percentiles read from a property group into rounded integer slew
 * words for a given update rate. High words use the comfort settings and mid words use the
 * audibility settings. Up and down words differ only in the percentile factor applied. Gain slew
 * words skip the percentile and use a different divisor.
 */
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS;
using TorreVik.Eulear.Utilities;
using System;

namespace TorreVik.Eulear.EulearApi.Wolverine.ADRO
{
	internal class WolverineAdroSlewsCalculator
	{
		private double UpdateRateHz { get; set; }

		private PropertyGroup AdroPropertyGroup { get; set; }


		public WolverineAdroSlewsCalculator(decimal updateRateHz, PropertyGroup adroPropertyGroup)
		{
			UpdateRateHz = (double)updateRateHz;
			AdroPropertyGroup = adroPropertyGroup;
		}


		public long GetHighUpSlewWord()
		{
			return CalculatePercentileUpSlewWord(CasPropertyItemIds.ComfortSlewRate_dB_per_s, CasPropertyItemIds.ComfortPercentile);
		}


		public long GetHighDownSlewWord()
		{
			return CalculatePercentileDownSlewWord(CasPropertyItemIds.ComfortSlewRate_dB_per_s, CasPropertyItemIds.ComfortPercentile);
		}


		public long GetMidUpSlewWord()
		{
			return CalculatePercentileUpSlewWord(CasPropertyItemIds.AudibilitySlewRate_dB_per_s, CasPropertyItemIds.AudibilityPercentile);
		}


		public long GetMidDownSlewWord()
		{
			return CalculatePercentileDownSlewWord(CasPropertyItemIds.AudibilitySlewRate_dB_per_s, CasPropertyItemIds.AudibilityPercentile);
		}


		/// <summary>
		/// Up scales by 100/(100-p). For example, rate 10, percentile 90 and 1000 Hz give
		/// 4096*10*10/(3.01*1000) ≈ 136.08, which rounds to 136.
		/// </summary>
		private long CalculatePercentileUpSlewWord(string slewRateId, string percentileId)
		{
			return CalculatePercentileSlewWord(slewRateId, percentileId, CalculatePercentileFactorUp);
		}


		/// <summary>
		/// Down scales by 100/p. The same example gives 4096*10*1.111/3010 ≈ 15.12, which rounds to
		/// 15.
		/// </summary>
		private long CalculatePercentileDownSlewWord(string slewRateId, string percentileId)
		{
			return CalculatePercentileSlewWord(slewRateId, percentileId, CalculatePercentileFactorDown);
		}


		/// <summary>
		/// A percentile of 100 makes this a double division by zero, giving infinity.
		/// </summary>
		private static double CalculatePercentileFactorUp(double percentile)
		{
			return 100 / (100 - percentile);
		}

		/// <summary>
		/// A percentile of 0 gives infinity here.
		/// </summary>
		private static double CalculatePercentileFactorDown(double percentile)
		{
			return 100 / percentile;
		}


		private long CalculatePercentileSlewWord(string slewRateId, string percentileId, Func<double, double> percentileFactorCalculator)
		{
			return CommonMath.StandardRound((4096 * GetDoubleFor(slewRateId) * percentileFactorCalculator(GetDoubleFor(percentileId))) / (3.01 * UpdateRateHz));
		}


		private double GetDoubleFor(string propertyItemId)
		{
			return (double)(AdroPropertyGroup[propertyItemId].AsNumeric().Value); 
		}


		public long GetGainUpSlewWord()
		{
			return CalculateGainSlewWord(CasPropertyItemIds.GainSlewUp_dB_per_s);
		}


		public long GetGainDownSlewWord()
		{
			return CalculateGainSlewWord(CasPropertyItemIds.GainSlewDown_dB_per_s);
		}


		/// <summary>
		/// For example, 20 dB/s at 1000 Hz gives 4096*20/6020 ≈ 13.61, which rounds to 14.
		/// </summary>
		private long CalculateGainSlewWord(string slewRateId)
		{
			return CommonMath.StandardRound((4096 * GetDoubleFor(slewRateId) / (6.02 * UpdateRateHz)));
		}
	}
}
