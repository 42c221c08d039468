/*
 * Internal action key whose text lacks the word Program found in the class name, so search by the
 * value, not the class name.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WDRCAcclimatisation
{
    internal static class WdrcAcclimatisationProgramRecordDataActionIds
    {
        public static readonly string Action = @"WdrcAcclimatisationRecordDataAction";
    }
}
