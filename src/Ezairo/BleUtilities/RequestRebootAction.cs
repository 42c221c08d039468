/*
 * Asks the BLE module to reboot, optionally clearing bonds. The action definition exposes a
 * ShouldClearBonds boolean choice defaulting to False. DoAction writes a 16-word block at offset 0
 * whose first word is 1 or 0 for that choice and whose other 15 words are zero.
 */
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Ezairo.BleUtilities
{
	class RequestRebootAction : BleUtilitiesAction
	{
		public override PropertyGroup CreateActionDefinition()
		{
			return new PropertyGroup(
				PropertyItems.PropertyItemIds.BleUtilities.RequestBleRebootActionIds.Action,
				new[]
				{
					new ChoicePropertyItem(
					PropertyItems.PropertyItemIds.BleUtilities.RequestBleRebootActionIds.ShouldClearBonds,
					BooleanChoice.AllChoices,
					BooleanChoice.False
				)
			});
		}

		public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
		{
			// Uses a write-only block writer because a reboot request has no readable counterpart.
			var writer = CreateBlockWriter(eulearActionParams, Subcommand.RequestReboot);

			var shouldclearbonds = eulearActionParams.PropertyToActOn[PropertyItemIds.BleUtilities.RequestBleRebootActionIds.ShouldClearBonds].AsBool();

			writer.Write(0,
				new[] {shouldclearbonds ? 1L : 0L}.Concat(Enumerable.Repeat(0L, 15))
			);

			return EmptyActionResult;
		}

		public override IEnumerable<string> GetTags()
		{
			return StandardTags.EmptyTags;
		}

		public override bool IsPublic()
		{
			return true;
		}
	}
}
