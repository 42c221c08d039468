/*
 * Holds the id string naming the internal program config record-data action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
	internal static class ProgramConfigRecordDataActionIds
	{
		internal static readonly string Action = "ProgramConfigRecordDataAction";
	}
}
