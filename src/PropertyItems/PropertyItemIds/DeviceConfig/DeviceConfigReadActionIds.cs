namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.DeviceConfig
{
	/// <summary>
	/// Reads a specific DeviceConfig ID
	/// </summary>
	public static class DeviceConfigReadActionIds
	{
		public static readonly string Action = "DeviceConfigReadAction";
	}
}
