namespace TorreVik.Eulear.EulearApi
{
    /// <summary>
    /// Module variant numbers passed to FirmwareInfo.GetModuleInfoIfExistsFor. Logging modules are
    /// listed in the firmware table as variant 0.
    /// </summary>
    internal static class ModuleTags
    {
        public const int Logging = 0;
    }
}
