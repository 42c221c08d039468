/*
 * Abstract entry point for a device platform. It supplies the module definitions and default
 * calibration ids, and creates the read-firmware action, the comms unlock action and the firmware
 * module numbers.
 */
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi
{
    abstract class PlatformDefinition
    {
        public abstract IEnumerable<ModuleDefinition> GetModuleDefinitions();

        public abstract IEnumerable<int> GetDefaultCalibrationIds();

        public abstract ReadFirmwareAction CreateReadFirmwareAction();

        public abstract CommsUnlockAction CreateCommsUnlockAction();
        
        public abstract FirmwareModuleNumbers CreateFirmwareModuleNumbers();
    }
}
