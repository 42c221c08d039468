/*
 * Ids for the raw CAS SNR estimate read action and its three outputs: signal-and-noise log2
 * values, noise log2 values and raw words.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS
{
	public static class CasReadSnrEstimateRawActionIds
	{
		public static readonly string Action = "CasReadSnrEstimateRawAction";

		public static class Out
		{
			public static readonly string SignalAndNoiseChannelLog2Values = "SignalAndNoiseChannelLog2Values";
			public static readonly string NoiseChannelLog2Values          = "NoiseChannelLog2Values";
			public static readonly string RawWords                        = "RawWords";
		}
	}
}
