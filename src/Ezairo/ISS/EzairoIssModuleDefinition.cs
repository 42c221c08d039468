/*
 * Declares the ISS module (module number 36) only when the firmware reports that module at a
 * supported version. Every member calls the same support check. When the check fails, the module
 * consumes no module numbers, creates no properties (null), creates no actions and requires no
 * calibration. When it passes, it supplies the record-data, submit and live-display actions.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories;

namespace TorreVik.Eulear.EulearApi.Ezairo.ISS
{
    internal class EzairoIssModuleDefinition : BaseModuleDefinitionImpl
    {
        private const int EzairoIssModuleNumber = 36;

        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            return IssSupportedIn(firmwareInfo) ? new[] { EzairoIssModuleNumber } : NoModulesConsumed;
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            if (!IssSupportedIn(moduleDefinitionParams.FirmwareInfo))
            {
                return null;
            }

            IssPropertyItemFactory issPropertyItemFactory = new IssPropertyItemFactory();
            return issPropertyItemFactory.CreateProperties();
        }

        /// <summary>
        /// Support needs the firmware's info for module 36, instance 0, to exist and its version to
        /// pass IsWithin(1, 1). Missing info counts as unsupported rather than failing.
        /// </summary>
        private static bool IssSupportedIn(FirmwareInfo firmwareInfo)
        {
            var issFirmwareInfo = firmwareInfo.GetModuleInfoIfExistsFor(EzairoIssModuleNumber, 0);
            return issFirmwareInfo != null && issFirmwareInfo.ModuleVersion.IsWithin(1, 1);
        }

        /// <summary>
        /// This is an iterator, so the check and the action creation run only when the caller
        /// enumerates. The submit action gets FFT bins created from this firmware info.
        /// </summary>
        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            FirmwareInfo firmwareInfo = moduleDefinitionParams.FirmwareInfo;
            if (!IssSupportedIn(firmwareInfo))
            {
                yield break;
            }

            yield return new EzairoIssRecordDataAction();
            yield return new EzairoIssSubmitAction(firmwareInfo.CreateFftBins());
            yield return new EzairoIssLiveDisplayAction();
        }

        public override IEnumerable<string> GetTags()
        {
            yield return StandardTags.ProgramModule;
        }

        /// <summary>
        /// Calibration id 1 is required only while ISS is supported.
        /// </summary>
        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            if (IssSupportedIn(firmwareInfo))
            {
                yield return 1; // Front Inlet Calibration
            }
        }
    }
}
