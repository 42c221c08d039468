/*
 * Describes one module kind for a firmware: the module numbers it consumes and the calibration ids
 * it needs. It also builds the property group, actions and tags it contributes from
 * ModuleDefinitionParams.
 */
using System.Collections.Generic;

using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi
{
    abstract class ModuleDefinition
    {
        public abstract IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo);

        public abstract PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams);

        public abstract IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams);
        
        public abstract IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo);

        public abstract IEnumerable<string> GetTags();
    }
}
