/*
 * Supplies the fixed string key for the MCADM freeze-adaption action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MCADM
{
    public static class McadmFreezeAdaptionActionIds
    {
        public static readonly string Action = @"McadmFreezeAdaptionAction";
    }
}
