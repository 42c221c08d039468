/*
 * Holds the id string naming the ADM module's property group.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.ADM
{
	public static class AdmPropertyItemIds
	{
		public static readonly string AdmModule = "AdmModule";
	}
}
