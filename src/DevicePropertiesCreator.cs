/*
 * Assembles the complete device property list from module definitions, in a fixed order. The order
 * is top-level module items loose, then a global-modules group, then a logging-modules group, then
 * the programs group. Each part filters the same definitions by a different tag and builds the
 * supported items with the shared params. The programs part is handed to
 * DeviceProgramPropertiesCreator, which receives the same params and definitions.
 */
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi
{
	using TorreVik.Eulear.EulearApi.PropertyItems;
	using PropertyItems.PropertyItemIds.Framework;

	internal class DevicePropertiesCreator
	{
		public DevicePropertiesCreator(ModuleDefinitionParams moduleDefinitionParams, IEnumerable<ModuleDefinition> moduleDefinitions)
		{
			ModuleDefinitionParams = moduleDefinitionParams;
			ModuleDefinitions = moduleDefinitions;
		}

		private ModuleDefinitionParams ModuleDefinitionParams { get; set; }
		private IEnumerable<ModuleDefinition> ModuleDefinitions { get; set; }

		public IEnumerable<PropertyItem> CreateProperties()
		{
			var topLevelModulePropertyItems = CreateTopLevelModulePropertyItems();
			var globalPropertyGroup = CreateGlobalModulesPropertyGroup();
			var loggingPropertyGroup = CreateLoggingModulesPropertyGroup();

			// It is given the same params and definitions, so program items come from the same
			// module set as the other groups.
			var devicePropertiesCreator = new DeviceProgramPropertiesCreator(ModuleDefinitionParams, ModuleDefinitions);

			var returnList = new List<PropertyItem>();
			// Top-level items are added individually rather than grouped, so they appear at the
			// root of the returned list.
			returnList.AddRange(topLevelModulePropertyItems);
			returnList.Add(globalPropertyGroup);
			returnList.Add(loggingPropertyGroup);
			returnList.AddRange(devicePropertiesCreator.CreateProperties());

			return returnList;
		}

		private IEnumerable<PropertyItem> CreateTopLevelModulePropertyItems()
		{
			var topLevelModulePropertyItems = ModuleDefinitions
				.FilterByTag(StandardTags.TopLevelModule)
				.CreateSupportedPropertyItems(ModuleDefinitionParams);
			return topLevelModulePropertyItems;
		}

		private PropertyGroup CreateGlobalModulesPropertyGroup()
		{
			var propertyItems = ModuleDefinitions
				.FilterByTag(StandardTags.GlobalModule)
				.CreateSupportedPropertyItems(ModuleDefinitionParams);
			return new PropertyGroup(StandardPropertyItemIds.GlobalModules, propertyItems);
		}

		private PropertyGroup CreateLoggingModulesPropertyGroup()
		{
			var propertyItems = ModuleDefinitions
				.FilterByTag(StandardTags.LoggingModule)
				.CreateSupportedPropertyItems(ModuleDefinitionParams);
			return new PropertyGroup(StandardPropertyItemIds.LoggingModules, propertyItems);
		}
	}
}
