/*
 * Bundles what module definitions receive: firmware info, a flag for unconsumed program or unknown
 * modules, and option strings. It also builds a bit value packer factory for record data from the
 * firmware's manufacturer id.
 */
using System.Collections.Generic;

using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi
{
    class ModuleDefinitionParams
    {
        public ModuleDefinitionParams(FirmwareInfo firmwareInfo, bool anyUnconsumedProgramOrUnknownModules, IEnumerable<string> options)
        {
            FirmwareInfo = firmwareInfo;
            AnyUnconsumedProgramOrUnknownModules = anyUnconsumedProgramOrUnknownModules;
            Options = options;
            // The factory flag is true when the firmware's manufacturer id differs from the
            // manufacturer constant it is compared with. Because FirmwareInfo is dereferenced
            // here, a null firmware info throws.
            RecordDataBitValuePackerFactory = new VariableBitValuePackerFactory(FirmwareInfo.ManufacturerId != DORRAVEL.DorravelConstants.DorravelManufacturerId);
        }

        /// <summary>
        /// Defaults to false for the unknown-modules flag and to an empty option list.
        /// </summary>
        public ModuleDefinitionParams(FirmwareInfo firmwareInfo) : this(firmwareInfo, false, new string[0])
        {
        }

        public FirmwareInfo FirmwareInfo { get; private set; }

        public bool AnyUnconsumedProgramOrUnknownModules { get; private set; }

        public IEnumerable<string> Options { get; private set; }

        public VariableBitValuePackerFactory RecordDataBitValuePackerFactory { get; }
    }
}
