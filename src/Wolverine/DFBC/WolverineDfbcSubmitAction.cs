/*
 * Sends the current DFBC settings to program RAM. The interpreter reads enabled, mode, bulk delay
 * and FBC state using the calibration group. WolverineDfbcSubmitCommand turns them into 20-bit
 * words and a command id, and the packed bytes go out through the connection agent with the
 * ProgramRAM command history.
 */
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyInterpreters;
using TorreVik.Eulear.Utilities;
using WordRepacker = TorreVik.Eulear.Utilities.WordRepacker;
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi.Wolverine.DFBC
{
    class WolverineDfbcSubmitAction : EulearAction
    {
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var interpreter = new DfbcPropertiesInterpreter((PropertyGroup)eulearActionParams.PropertyToActOn, eulearActionParams.GetCalibrationPropertyGroup(), CalibrationScheme.Scheme1);

            var submitCommand = new WolverineDfbcSubmitCommand(interpreter.Enabled, interpreter.Mode, interpreter.BulkDelay, interpreter.IsFbc);
            // The command data consists of 20-bit words, so it is repacked into a byte stream
            // before sending.
            var dataToSend = WordRepacker.Word20BitToBytes.Pack(submitCommand.Create20BitDataToSubmit());

            var programRamCommandHistory = eulearActionParams.CommandHistories[CommandHistoryIds.ProgramRAM];
            eulearActionParams.ConnectionAgent.SendData((long)submitCommand.GetCommandId(), dataToSend, programRamCommandHistory);
            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.DFBC.DfbcSubmitActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.ProgramModuleSubmitAction };
        }

        /// <summary>
        /// Not public; GetTags marks it as a program module submit action.
        /// </summary>
        public override bool IsPublic()
        {
            return false;
        }
    }
}
