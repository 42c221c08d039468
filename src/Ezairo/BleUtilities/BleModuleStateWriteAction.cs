/*
 * Writes the requested BLE module state from the device's global BLE utilities properties. It runs
 * three checks, each throwing InvalidOperationException: the property must exist, must hold a
 * BleModuleStateChoice, and must not be Reboot. Only then is the choice value written as a single
 * word at offset 0, through a reader/writer built for the ReadState and WriteState subcommands.
 */
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using System;
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi.Ezairo.BleUtilities
{
	class BleModuleStateWriteAction : BleUtilitiesAction
	{
		public override PropertyItems.PropertyGroup CreateActionDefinition()
		{
			return new PropertyItems.PropertyGroup(PropertyItems.PropertyItemIds.BleUtilities.WriteBleModuleStateActionIds.Action);
		}

		public override IEnumerable<PropertyItems.PropertyItem> DoAction(EulearActionParams eulearActionParams)
		{
			var module = GetModule(eulearActionParams);

			var modulestate = module[PropertyItemIds.BleUtilities.BleUtilitiesPropertyItemIds.ModuleState];

			if (modulestate.IsNull())
				throw new InvalidOperationException("Required BLE module state property does not exist");

			// `as` yields null for any choice of another type, which the next check turns into an
			// exception.
			var choice = modulestate.AsChoice().Value as BleModuleStateChoice;

			if (choice == null)
				throw new InvalidOperationException("Requested module state was not a valid value");

			var val = choice.Value;

			// Reboot is a readable state but is not written here; the separate reboot action
			// writes its request through a different subcommand.
			if (val == BleModuleStateChoice.Reboot.Value)
				throw new InvalidOperationException("Requested BLE module state property is not valid for writing");
			
			var readerwriter = CreateBlockReaderWriter(eulearActionParams, Subcommand.ReadState, Subcommand.WriteState);
			readerwriter.Write(0, new[] { (long) val });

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
