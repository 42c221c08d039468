/*
 * Holds the id string naming the CAS acclimatisation write action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CASAcclimatisation
{
	public static class CasAcclimatisationWriteActionIds
	{
		public static readonly string Action = "CasAcclimatisationWriteAction";
	}
}
