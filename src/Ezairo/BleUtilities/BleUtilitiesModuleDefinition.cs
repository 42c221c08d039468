/*
 * Declares the BLE utilities global module, supported only when the firmware reports module 2053
 * with a version passing IsWithin(1, 1). In that case it claims module 2053, adds a ModuleState
 * choice property defaulting to Control, and creates the BLE actions. Otherwise it returns no
 * properties, actions or consumed modules. A null FirmwareInfo counts as unsupported because of
 * the null-conditional lookup.
 */
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi.Ezairo.BleUtilities
{
	class BleUtilitiesModuleDefinition : BaseModuleDefinitionImpl
	{
		public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
		{
			var firmwareInfo = moduleDefinitionParams.FirmwareInfo;

			if (!IsModuleSupported(firmwareInfo))
				return NoActions;

			return new EulearAction[]
			{
				new BleModuleStateWriteAction(),
				new BleModuleStateReadAction(),
				new RequestNotificationAction(),
				new AdvertisingNameWriteAction(),
				new RequestRebootAction()
			};
		}

		public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
		{
			if (!IsModuleSupported(moduleDefinitionParams.FirmwareInfo))
				return NoProperties;

			var props = new PropertyItem[]
			{
				new ChoicePropertyItem(
					PropertyItemIds.BleUtilities.BleUtilitiesPropertyItemIds.ModuleState,
					BleModuleStateChoice.AllChoices,
					BleModuleStateChoice.Control
				)
			};

			return new PropertyGroup
			(
				PropertyItemIds.BleUtilities.BleUtilitiesPropertyItemIds.BleUtilitiesModule,
				props
			);
		}

		public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
		{
			// The module number must match the one checked in IsModuleSupported.
			return IsModuleSupported(firmwareInfo) ? new[] { 2053 } : NoModulesConsumed;
		}

		public override IEnumerable<string> GetTags()
		{
			return new[] { StandardTags.GlobalModule };
		}

		bool IsModuleSupported(FirmwareInfo firmwareInfo)
		{
			// Second argument 0 matches the lookup pattern used for AGCO module 57.
			var moduleInfo = firmwareInfo?.GetModuleInfoIfExistsFor(2053, 0);

			return moduleInfo != null && moduleInfo.ModuleVersion.IsWithin(1, 1);
		}
	}
}
