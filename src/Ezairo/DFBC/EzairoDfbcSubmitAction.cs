/*
 * Sends a program's DFBC settings to the device. It reads them through an interpreter that uses
 * the calibration group under Scheme2 and builds an EzairoDfbcSubmitCommand. It then sends the
 * command id and data through the connection agent, logged in the ProgramRAM command history.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.DFBC
{
    using System.Collections.Generic;

    using Utilities;

    using EulearActionIds = PropertyItems.PropertyItemIds.DFBC.DfbcSubmitActionIds;
    using PropertyInterpreters = PropertyItems.PropertyInterpreters;
    using PropertyItems = PropertyItems;

    internal class EzairoDfbcSubmitAction : EulearAction
    {
        public EzairoDfbcSubmitAction(decimal sampleRateHz)
        {
            SampleRateHz = sampleRateHz;
        }

        public decimal SampleRateHz { get; set; }

        public override IEnumerable<PropertyItems.PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var dfbcInterpreter = new PropertyInterpreters.DfbcPropertiesInterpreter((PropertyItems.PropertyGroup)eulearActionParams.PropertyToActOn, eulearActionParams.GetCalibrationPropertyGroup(), CalibrationScheme.Scheme2);

            // The command's constructor checks the bulk delay and the speed exponents, and throws
            // before anything is sent if either is out of range.
            var submitCommand = new EzairoDfbcSubmitCommand(dfbcInterpreter.Enabled, dfbcInterpreter.Mode, dfbcInterpreter.BulkDelay, SampleRateHz, dfbcInterpreter.GetFastAndSlowSpeedExponents());
            var dataToSubmit = submitCommand.CreateDataToSubmit();
            var commandHistory = eulearActionParams.CommandHistories[History.CommandHistoryIds.ProgramRAM];

            eulearActionParams.ConnectionAgent.SendData(submitCommand.GetCommandId(), dataToSubmit, commandHistory);

            // No property items come back; the action's only effect is the data sent.
            return EmptyActionResult;
        }
        #region EulearAction overrides
        public override PropertyItems.PropertyGroup CreateActionDefinition()
        {
            return new PropertyItems.PropertyGroup(EulearActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.ProgramModuleSubmitAction };
        }

        public override bool IsPublic() { return false; }
        #endregion
    }
}
