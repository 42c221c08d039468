/*
 * Defines the top-level calibration module. It consumes module 1 for any firmware and exposes one
 * numeric collection per calibration id. It supplies a read action and a write action, both
 * limited to the firmware's NumCalBlocks. The module requires no calibration ids of its own.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;

namespace TorreVik.Eulear.EulearApi.Wolverine.Calibration
{
    internal class WolverineCalibrationModuleDefinition : BaseModuleDefinitionImpl
    {
        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            return new[] {1};
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            // Children are named by the id number as a string, and id 8 is not among them. The
            // read action only copies data for ids that exist here, so values stored under id 8 or
            // any other unlisted id are dropped on read.
            IEnumerable<PropertyItem> calibrationPropertyGroups =
                new[] {1, 2, 3, 4, 5, 6, 7, 9}.Select(x => new NumericCollectionPropertyItem(x.ToString())).Cast<PropertyItem>();
            return new PropertyGroup(StandardPropertyItemIds.CalibrationModule, calibrationPropertyGroups);
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            // Both actions share this limit; the write action rejects an image longer than 16
            // words per block times this count.
            var numCalBlocks = moduleDefinitionParams.FirmwareInfo.NumCalBlocks;
            return new EulearAction[]
            {
                new WolverineReadCalibrationAction(numCalBlocks),
                new WolverineWriteCalibrationAction(numCalBlocks)
            };
        }

        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            return NoCalibrationIdsRequired;
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] {StandardTags.TopLevelModule};
        }
    }
}
