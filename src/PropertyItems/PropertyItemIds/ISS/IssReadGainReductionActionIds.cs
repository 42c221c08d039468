/*
 * Holds the ISS read-gain-reduction action key and, in the nested Out class, the GainReduction_dB
 * key.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.ISS
{
    public static class IssReadGainReductionActionIds
    {
        public static readonly string Action = @"IssReadGainReductionAction";

        public static class Out
        {
            public static readonly string GainReduction_dB = @"GainReduction_dB";
        }
    }
}
