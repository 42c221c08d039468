/*
 * Writes a program's CAS settings to device RAM. DoAction wraps the program's CAS property group
 * in an interpreter. EzairoCasSubmitCommandSet then builds the commands from that interpreter, the
 * base command number, the FFT bins and the action params. Each command is sent through a writer
 * tagged with the program RAM history ID.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.Ezairo.CAS.Commands;
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyInterpreters;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.CAS
{
    internal class EzairoCasSubmitAction : EulearAction
    {
        private readonly string expectedCasModuleIdentifier;
        private readonly int casBaseCommandNumber;

        /// <summary>
        /// The WAP noise-threshold override defaults to off; the module definition passes in the
        /// value from the support info.
        /// </summary>
        public EzairoCasSubmitAction(string expectedCasModuleIdentifier, int casBaseCommandNumber, FftBins fftBins, bool overrideWapNoiseThresholdChannels = false)
        {
            this.expectedCasModuleIdentifier = expectedCasModuleIdentifier;
            this.casBaseCommandNumber = casBaseCommandNumber;
            this.FftBins = fftBins;
            this.OverrideWapNoiseThresholdChannels = overrideWapNoiseThresholdChannels;
        }

        public FftBins FftBins { get; private set; }

        /// <summary>
        /// Passed to the command set in DoAction.
        /// </summary>
        public bool OverrideWapNoiseThresholdChannels { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var casInterpreter = new CasPropertiesInterpreter(GetCasPropertyGroup(eulearActionParams));

            var commands =
                new EzairoCasSubmitCommandSet(
                    this.casBaseCommandNumber,
                    this.FftBins,
                    eulearActionParams,
                    casInterpreter,
                    overrideWapNoiseThresholdChannels: this.OverrideWapNoiseThresholdChannels);

            var writeToRamCommand = eulearActionParams.CreateEzairoBlockIdStartBit18CommandWriter(CommandHistoryIds.ProgramRAM);

            // Commands are written one at a time, in the order the command set lists them.
            foreach (var command in commands.Commands)
            {
                writeToRamCommand(command.GetCommandId(), command.CreateDataToSubmit());
            }
            // Submitting produces no output properties, so an empty array is returned.
            return new PropertyItem[] { };
        }

        private PropertyGroup GetCasPropertyGroup(EulearActionParams eulearActionParams)
        {
            // The cast throws InvalidCastException if the item under the expected identifier is
            // not a PropertyGroup.
            return (PropertyGroup)eulearActionParams.PropertyToActOn[this.expectedCasModuleIdentifier];
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(CasSubmitActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.ProgramModuleSubmitAction };
        }

        public override bool IsPublic()
        {
            // Returns false, unlike the three read actions in this namespace, which return true.
            return false;
        }
    }
}
