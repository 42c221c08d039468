/*
 * Ids for the action that reads global program data and valid programs. Three of its outputs take
 * their values from StandardPropertyItemIds, so they share those item ids. EnabledProgramIndices
 * is the same string as in ReadGlobalProgramDataActionIds.Out.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
	public static class GetGlobalProgramDataAndValidProgramsActionIds
	{
		public static readonly string Action = "GetGlobalProgramDataAndValidProgramsAction";

		public static class Out
		{
			public static readonly string EnabledProgramIndices = "EnabledProgramIndices";
			public static readonly string StartupDelay_s = StandardPropertyItemIds.StartupDelay_s;
			public static readonly string AutoSwitchProgramIndex = StandardPropertyItemIds.AutoSwitchProgramIndex;
			public static readonly string AutoSwitchProgramIsHidden = StandardPropertyItemIds.AutoSwitchProgramIsHidden;
		}
	}
}
