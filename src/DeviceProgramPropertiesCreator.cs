/*
 * Builds the property tree for the device's programs: one group per program index up to the
 * firmware's NumPrograms, followed by the auto-switch and startup-delay settings. CreateProperties
 * first builds the program-module items and the input-mode choice once, as templates. It then adds
 * fresh Clone() results of those templates to each program's group. The whole list is returned
 * wrapped in a single Programs group.
 */
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi
{
	using TorreVik.Eulear.EulearApi.PropertyItems;
	using PropertyItems.Choices;
	using PropertyItems.PropertyItemFactories;
	using PropertyItems.PropertyItemIds.Framework;

	internal class DeviceProgramPropertiesCreator
	{
		public DeviceProgramPropertiesCreator(ModuleDefinitionParams moduleDefinitionParams, IEnumerable<ModuleDefinition> moduleDefinitions)
		{
			ModuleDefinitionParams = moduleDefinitionParams;
			ModuleDefinitions = moduleDefinitions;
		}

		private ModuleDefinitionParams ModuleDefinitionParams { get; set; }
		private IEnumerable<ModuleDefinition> ModuleDefinitions { get; set; }

		public IEnumerable<PropertyItem> CreateProperties()
		{
			// Built once before the loop; each program receives clones of these items, never these
			// instances.
			var programModuleProperties = ModuleDefinitions
				.FilterByTag(StandardTags.ProgramModule)
				.CreateSupportedPropertyItems(ModuleDefinitionParams)
				.ToList();

			var inputModeChoice = CreateInputModeChoice();

			var listOfPrograms = new List<PropertyItem>();
			for (var programIndex = 0; programIndex < ModuleDefinitionParams.FirmwareInfo.NumPrograms; programIndex++)
			{
				var perProgramProperties = new List<PropertyItem>();

				// Each program starts with an enabled flag that defaults to true.
				perProgramProperties
					.Add(new ChoicePropertyItem(
						StandardPropertyItemIds.ProgramEnabled,
						BooleanChoice.AllChoices.Cast<Choice>(),
						BooleanChoice.True));

				perProgramProperties.AddRange(programModuleProperties.Select(x => x.Clone()));

				// inputModeChoice is null when no input-module items exist, so in that case
				// programs get no input-mode entry.
				inputModeChoice.IfNotNullDo(x => perProgramProperties.Add(x.Clone()));

				// The group identifier is the zero-based index, so with NumPrograms = 3 the groups
				// are "0", "1" and "2".
				listOfPrograms.Add(new PropertyGroup(programIndex.ToString(), perProgramProperties));
			}

			// These sit beside the per-program groups inside Programs, not inside any of them.
			listOfPrograms.AddRange(CreateAutoSwitchProperties());
			listOfPrograms.Add(CreateStartupDelayProperty());

			return new[]
			{
				new PropertyGroup(StandardPropertyItemIds.Programs, listOfPrograms)
			};
		}

		private IEnumerable<PropertyItem> CreateAutoSwitchProperties()
		{
			var autoSwitchProgramProperty = CreateAutoSwitchProperty(ModuleDefinitionParams.FirmwareInfo.NumPrograms);

			var listOfProperties = new List<PropertyItem> { autoSwitchProgramProperty, CreateAutoSwitchHiddenProperty() };
			return listOfProperties;
		}

		public static PropertyItem CreateStartupDelayProperty()
		{
			return new NumericPropertyItem(StandardPropertyItemIds.StartupDelay_s);
		}

		private ChoicePropertyItem CreateInputModeChoice()
		{
			// Each choice takes the Identifier of a supported input-module item, so the choice
			// values are those items' identifiers.
			var inputModuleChoices = ModuleDefinitions.FilterByTag(StandardTags.InputModule).CreateSupportedPropertyItems(ModuleDefinitionParams)
				.Select(x => new Choice(x.Identifier))
				.ToArray();
			if (inputModuleChoices.Length == 0)
			{
				return null;
			}
			// The first input module in sequence order is the default.
			var defaultChoice = inputModuleChoices[0];
			return new ChoicePropertyItem(StandardPropertyItemIds.InputModule, inputModuleChoices, defaultChoice);
		}

		public static PropertyItem CreateAutoSwitchProperty(int numPrograms)
		{
			// None comes first, so index 0 always exists as the default even when numPrograms is 0
			// or negative; numPrograms = 3 gives None, "0", "1", "2".
			var autoSwitchChoices = new List<Choice> { Choice.None };
			for (var i = 0; i < numPrograms; i++)
			{
				autoSwitchChoices.Add(new Choice(i.ToString()));
			}
			var autoSwitchProgramProperty = new ChoicePropertyItem(StandardPropertyItemIds.AutoSwitchProgramIndex, autoSwitchChoices, autoSwitchChoices[0]);
			return autoSwitchProgramProperty;
		}

		public static PropertyItem CreateAutoSwitchHiddenProperty()
		{
			return StandardPropertyItemFactories.CreateBooleanItem(StandardPropertyItemIds.AutoSwitchProgramIsHidden, false);
		}
	}
}
