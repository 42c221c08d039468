/*
 * Holds the MDA get-section action key and the SectionToGetIndex key beside it, plus the
 * MdaSection key in the nested Out class.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MDA
{
    public static class MdaGetSectionActionIds
    {
        public static readonly string Action = @"MdaGetSectionAction";

        public static readonly string SectionToGetIndex = @"SectionToGetIndex";

        public static class Out
        {
            public static readonly string MdaSection = @"MdaSection";
        }
    }
}
