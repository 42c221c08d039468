/*
 * Base for BLE utility actions, sharing how their command ids are formed and how their block
 * readers and writers are built. Each subcommand id is the base id plus the subcommand number
 * shifted left by 12. All reads and writes are logged to the global module RAM history. GetModule
 * reads the BLE module from the device's global modules rather than from a program.
 */
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;

namespace TorreVik.Eulear.EulearApi.Ezairo.BleUtilities
{
	abstract class BleUtilitiesAction : EulearAction
	{
		static readonly int baseCommandId = 8390738;

		protected static int GetCommand(Subcommand subcommand)
		{
			// Subcommand occupies bits 12 and up, e.g. a subcommand value of 2 gives 8390738 +
			// 8192. The base keeps its low 12 bits unchanged.
			return baseCommandId + ((int)subcommand << 12);
		}

		protected EzairoReaderWriter16WordBlocks CreateBlockReaderWriter(
			EulearActionParams eulearActionParams,
			Subcommand read,
			Subcommand write
		)
		{
			var connectionAgent = eulearActionParams.ConnectionAgent;
			var commandHistory = eulearActionParams.CommandHistories[CommandHistoryIds.GlobalModuleRAM];
			// The write command id comes before the read command id here, the reverse of this
			// method's parameter order.
			return new EzairoReaderWriter16WordBlocks(18, connectionAgent, commandHistory, GetCommand(write), GetCommand(read));
		}

		protected EzairoWriter16WordBlocksBlockIdStartBit18 CreateBlockWriter(
			EulearActionParams eulearActionParams
		,Subcommand write)
		{
			var connectionAgent = eulearActionParams.ConnectionAgent;
			var commandHistory = eulearActionParams.CommandHistories[CommandHistoryIds.GlobalModuleRAM];
			var Command = GetCommand(write);

			return new EzairoWriter16WordBlocksBlockIdStartBit18(connectionAgent, commandHistory, Command);
		}

		protected PropertyItem GetModule(EulearActionParams actionParams)
		{
			// Indexes the device's global modules, so the state is per device, not per program.
			var globalmodules = actionParams.DeviceToActOn.Properties[PropertyItemIds.Framework.StandardPropertyItemIds.GlobalModules];
			var module = globalmodules[PropertyItemIds.BleUtilities.BleUtilitiesPropertyItemIds.BleUtilitiesModule];
			return module;
		}
	}
}
