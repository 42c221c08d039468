/*
 * Describes the AGCO program module, which is offered only when the firmware reports module 57
 * with a version passing IsWithin(1, 1). In that case it claims module number 57. It creates the
 * Enabled, Threshold and time-constant properties with their defaults, and it creates a
 * fitting-table record action and a submit action bound to the firmware sample rate. When the
 * module is unsupported, every member returns its empty result, so no AGCO properties or actions
 * exist for that firmware.
 */
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories;
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi.Ezairo.AGCO
{
	class EzairoAgcoModuleDefinition : BaseModuleDefinitionImpl
	{
		private const int AgcoModuleNumber = 57;

		public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
		{
			return IsAgcoSupported(firmwareInfo) ?
				       new[] { AgcoModuleNumber } :
				       NoModulesConsumed;
		}

		public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
		{
			if (!IsAgcoSupported(moduleDefinitionParams.FirmwareInfo))
				return NoProperties;

			// Defaults are disabled, -3 dBFS threshold, 3 ms attack and 50 ms release, all inside
			// the ranges EzairoAgcoCalculator.Validate accepts.
			PropertyItem[] props =
			{
				StandardPropertyItemFactories.CreateBooleanItem(
					PropertyItemIds.AGCO.AgcoPropertyItemIds.Enabled,
					false
				),
				StandardPropertyItemFactories.CreateNumericItem(PropertyItemIds.AGCO.AgcoPropertyItemIds.Threshold_dBFS, -3),
				StandardPropertyItemFactories.CreateNumericItem(PropertyItemIds.AGCO.AgcoPropertyItemIds.AttackTimeConstant_ms, 3),
				StandardPropertyItemFactories.CreateNumericItem(PropertyItemIds.AGCO.AgcoPropertyItemIds.ReleaseTimeConstant_ms, 50)
			};

			return new PropertyGroup
			(
				PropertyItemIds.AGCO.AgcoPropertyItemIds.AgcoModule,
				props
			);
		}

		public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
		{
			var firmwareInfo = moduleDefinitionParams.FirmwareInfo;

			if (!IsAgcoSupported(firmwareInfo))
				return NoActions;

			return new EulearAction[]
			{
				new EzairoAgcoRecordDataAction(),
				new EzairoAgcoSubmitAction((decimal)firmwareInfo.SampleRateHz)
			};
		}

		public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
		{
			return NoCalibrationIdsRequired;
		}

		public override IEnumerable<string> GetTags()
		{
			return new[] { StandardTags.ProgramModule };
		}

		public static bool IsAgcoSupported(FirmwareInfo firmwareInfo)
		{
			// Looks up module 57 with second argument 0. An absent module means unsupported.
			var moduleInfo = firmwareInfo.GetModuleInfoIfExistsFor(AgcoModuleNumber, 0);

			if (moduleInfo == null)
				return false;

			return moduleInfo.ModuleVersion.IsWithin(1, 1);
		}
	}
}
