/*
 * Supplies the fixed string key for the MCADM unfreeze-adaption action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MCADM
{
    public static class McadmUnfreezeAdaptionActionIds
    {
        public static readonly string Action = @"McadmUnfreezeAdaptionAction";
    }
}
