namespace TorreVik.Eulear.EulearApi
{
    /// <summary>
    /// Static strings denoting the names of standard options, otherwise known as compile-time flags
    /// </summary>
    internal static class StandardOptions
    {
        /// <summary>
        /// Option names are compared as exact strings, so renaming a value changes which flag is
        /// matched.
        /// </summary>
        public static readonly string WnrAdvancedOption = "WnrAdvanced";
        public static readonly string ShowInternalFirmwareInfoOption = "ShowInternalFirmwareInfo";
    }
}
