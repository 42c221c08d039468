/*
 * Defines the key for the get-firmware-info action and, in the nested Out class, further keys
 * grouped under it. Out mixes public keys, which other assemblies can read, with internal keys,
 * which are visible only inside this assembly.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
    public static class GetFirmwareInfoActionIds
    {
        public static readonly string Action = @"GetFirmwareInfoAction";

        public static class Out
        {
            public static readonly string FirmwareVersion = @"FirmwareVersion";
            public static readonly string NumberOfFftBins = @"NumberOfFftBins";
            public static readonly string SamplingRate_Hz = @"SamplingRate_Hz";
            public static readonly string NumberOfPrograms = @"NumberOfPrograms";
            public static readonly string ManufacturerId = @"ManufacturerId";

            /// <summary>
            /// Internal keys stay confined to this assembly even though the Out class is public.
            /// </summary>
            internal static readonly string LoggingPeriodMinutes = @"LoggingPeriodMinutes";
            /// <summary>
            /// These literals lack the @ prefix, but they contain no backslashes, so the text is
            /// the same as it would be with it.
            /// </summary>
            internal static readonly string NumCalBlocks = "NumCalBlocks";
            internal static readonly string NumFittingTableBlocks = "NumFittingTableBlocks";
            internal static readonly string NumMdaBlocks = "NumMdaBlocks";
            /// <summary>
            /// Modules, ModuleNumber, Variant, Version, Revision and Update are flat sibling keys
            /// here, and this class expresses no nesting among them.
            /// </summary>
            internal static readonly string Modules = "Modules";
            internal static readonly string ModuleNumber = "ModuleNumber";
            internal static readonly string Variant = "Variant";
            internal static readonly string Version = "Version";
            internal static readonly string Revision = "Revision";
            internal static readonly string Update = "Update";
        }

    }
}
