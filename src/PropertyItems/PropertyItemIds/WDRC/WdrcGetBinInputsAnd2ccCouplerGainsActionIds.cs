/*
 * Holds the WDRC bin-inputs-and-coupler-gains action key and the ProgramIndexToUse key beside it,
 * plus two keys in the nested Out class. ProgramIndexToUse has the same text in every WDRC get
 * action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WDRC
{
    public static class WdrcGetBinInputsAnd2ccCouplerGainsActionIds
    {
        public static readonly string Action = @"WdrcGetBinInputsAnd2ccCouplerGainsAction";

        public static readonly string ProgramIndexToUse = @"ProgramIndexToUse";

        public static class Out
        {
            public static readonly string BinInputLevels_dBSPL = @"BinInputLevels_dBSPL";
            public static readonly string Bin2ccCouplerGains_dB = @"Bin2ccCouplerGains_dB";
        }
    }
}
