/*
 * Submits the AFS settings to the device. It reads the acted-on property group through
 * AfsPropertiesInterpreter and builds a WolverineAfsSubmitCommand. It then packs that command's
 * 20-bit words into bytes and sends them under the command's id, passing the ProgramRAM command
 * history along. When the settings are enabled but invalid, the command's constructor throws
 * InvalidOperationException before anything is sent.
 */
using System;
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyInterpreters;
using TorreVik.Eulear.Utilities;
using TorreVik.Eulear.Utilities.WordRepacker;

namespace TorreVik.Eulear.EulearApi.Wolverine.AFS
{
    internal class WolverineAfsSubmitAction : EulearAction
    {
        public WolverineAfsSubmitAction(FftBins fftBins)
        {
            FftBins = fftBins;
        }

        public FftBins FftBins { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // PropertyToActOn must be a PropertyGroup, otherwise this cast throws.
            var propertyInterpreter = new AfsPropertiesInterpreter((PropertyGroup)eulearActionParams.PropertyToActOn);
            // Only the sample rate and bin count are passed on, and the command builds its own
            // FftBins from them.
            var commandApi =
                new WolverineAfsSubmitCommand(FftBins.SampleRateHz, FftBins.NumberOfBins, propertyInterpreter.Enabled,
                    propertyInterpreter.Mode, propertyInterpreter.LowFrequencyHz, propertyInterpreter.HighFrequencyHz,
                    propertyInterpreter.SuppressionTime_s);
            var dataToSend = Word20BitToBytes.Pack(commandApi.Create20BitDataToSubmit());
            var history = eulearActionParams.CommandHistories[CommandHistoryIds.ProgramRAM];
            eulearActionParams.ConnectionAgent.SendData(commandApi.GetCommandId(), dataToSend, history);
            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return
                new PropertyGroup(
                    EulearApi.PropertyItems.PropertyItemIds.AFS.AfsSubmitActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] {StandardTags.ProgramModuleSubmitAction};
        }

        public override bool IsPublic()
        {
            return false;
        }
    }
}
