/*
 * Describes the DFBC program module for Wolverine firmware. Every public method first maps the
 * firmware's module 7 entry to a DfbcVersionInfo through CreateVersionInfo. When no mapping
 * exists, the module consumes nothing, creates no properties or actions and needs no calibration.
 * When one does, it supplies the property group id and modes for the property factory and the
 * record id for the record-data action, and the module asks for calibration id 9. The mapping is
 * recomputed in each call, not cached, so the methods agree as long as they get the same
 * FirmwareInfo.
 */
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories;
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi.Wolverine.DFBC
{
    class WolverineDfbcModuleDefinition : BaseModuleDefinitionImpl
    {
        /// <summary>
        /// Firmware slot number of the DFBC module; it is both looked up in FirmwareInfo and
        /// reported as consumed.
        /// </summary>
        private const int DfbcModuleNumber = 7;

        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            // Module 7 is claimed only when its variant and version are recognised, so an
            // unrecognised combination consumes nothing.
            return CreateVersionInfo(firmwareInfo) != null ? 
                new[] { DfbcModuleNumber } : 
                NoModulesConsumed;
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            var versionInfo = CreateVersionInfo(moduleDefinitionParams.FirmwareInfo);
            if (versionInfo == null)
            {
                return null;
            }

            // Variant 0 leaves AvailableModes and DefaultMode unset, so the factory receives their
            // defaults; this definition never supplies the speed exponent.
            return new DfbcPropertyItemFactory(
                modulePropertyItemId: versionInfo.ModulePropertyItemId,
                availableModes: versionInfo.AvailableModes,
                defaultMode: versionInfo.DefaultMode,
                fastAndSlowSpeedExponent: null
                ).CreateProperties();
        }

        /// <summary>
        /// Maps module 7's variant and version to the property id, mode list and fitting-table
        /// record id. Branches are tried top to bottom and the first match wins. Null means either
        /// no module or an unsupported combination, and every caller treats it as absent.
        /// </summary>
        private static DfbcVersionInfo CreateVersionInfo(FirmwareInfo firmwareInfo)
        {
            var moduleInfo = firmwareInfo.GetModuleInfoIfExistsFor(DfbcModuleNumber);
            if (moduleInfo == null)
            {
                return null;
            }

            // Variant 0 uses the plain FBC property group id and record 11 and defines no modes.
            if (moduleInfo.ModuleIdentifier.Variant == 0 && moduleInfo.ModuleVersion.IsWithin(1, 2))
            {
                return new DfbcVersionInfo
                {
                    ModulePropertyItemId = PropertyItemIds.FBC.FbcPropertyItemIds.FbcModule,
                    RecordId = 11,
                };
            }
            else if (moduleInfo.ModuleIdentifier.Variant == 1 && moduleInfo.ModuleVersion.IsWithin(1, 2))
            {
                return new DfbcVersionInfo
                {
                    ModulePropertyItemId = PropertyItemIds.DFBC.DfbcPropertyItemIds.DfbcModule,
                    RecordId = 20,
                };
            }
            else if (moduleInfo.ModuleIdentifier.Variant == 1 && moduleInfo.ModuleVersion.IsWithin(2, 3))
            {
                // Record 21 is shared by variant 1 at IsWithin(2, 3) and by variant 2; they differ
                // only in whether the weak DFBC modes are offered.
                return new DfbcVersionInfo
                {
                    ModulePropertyItemId = PropertyItemIds.DFBC.DfbcPropertyItemIds.DfbcModule,
                    AvailableModes = new[] { DfbcModeChoice.FastStrongDfbc, DfbcModeChoice.SlowStrongDfbc, DfbcModeChoice.FastFbc, DfbcModeChoice.SlowFbc },
                    DefaultMode = DfbcModeChoice.FastStrongDfbc,
                    RecordId = 21,
                };
            }
            else if (moduleInfo.ModuleIdentifier.Variant == 2 && moduleInfo.ModuleVersion.IsWithin(1, 3))
            {
                return new DfbcVersionInfo
                {
                    ModulePropertyItemId = PropertyItemIds.DFBC.DfbcPropertyItemIds.DfbcModule,
                    AvailableModes = new[] { DfbcModeChoice.FastStrongDfbc, DfbcModeChoice.SlowStrongDfbc, DfbcModeChoice.FastWeakDfbc, DfbcModeChoice.SlowWeakDfbc, DfbcModeChoice.FastFbc, DfbcModeChoice.SlowFbc },
                    DefaultMode = DfbcModeChoice.FastStrongDfbc,
                    RecordId = 21,
                };
            }

            return null;
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            var versionInfo = CreateVersionInfo(moduleDefinitionParams.FirmwareInfo);
            if (versionInfo == null)
            {
                return NoActions;
            }

            // The record id chosen above ties the fitting-table action to this firmware's record;
            // the submit action takes no version data.
            return new List<EulearAction>
            {
                new WolverineDfbcRecordDataAction(versionInfo.RecordId),
                new WolverineDfbcSubmitAction(),
            };
        }

        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            var calibrationIds = new List<int>();

            if (CreateVersionInfo(firmwareInfo) != null)
            {
                // Calibration id 9 is requested only for a recognised DFBC module; otherwise the
                // list stays empty.
                calibrationIds.Add(9);
            }

            return calibrationIds;
        }

        public override IEnumerable<string> GetTags()
        {
            return new [] { StandardTags.ProgramModule };
        }
    }
}
