/*
 * Ids for the action that asks whether program writes are restricted, and its
 * IsWriteProgramRestricted output item.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
	public static class GetIsWriteProgramRestrictedActionIds
	{
		public static readonly string Action = "GetIsWriteProgramRestrictedAction";

		public static class Out
		{
			public static readonly string IsWriteProgramRestricted = "IsWriteProgramRestricted";
		}
	}
}
