namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.DeviceConfig
{
    /// <summary>
    /// Writes a specific Deviceconfig ID
    /// </summary>
    public static class DeviceConfigWriteActionIds
	{
		public static readonly string Action = "DeviceConfigWriteAction";
	}
}
