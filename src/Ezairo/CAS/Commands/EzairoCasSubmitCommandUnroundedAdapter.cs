/*
 * Adapts an unrounded command to EzairoCasSubmitCommand: the command id passes through unchanged,
 * and each decimal DSP word is rounded and masked by EzairoCommonMethods.RoundAndMaskDspWord as
 * the data is produced.
 */
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Ezairo.CAS.Commands
{
    internal class EzairoCasSubmitCommandUnroundedAdapter : EzairoCasSubmitCommand
    {
        public EzairoCasSubmitCommandUnroundedAdapter(EzairoCasSubmitUnroundedCommand unroundedCommand)
        {
            UnroundedCommand = unroundedCommand;
        }

        private EzairoCasSubmitUnroundedCommand UnroundedCommand { get; set; }

        public override int GetCommandId()
        {
            return UnroundedCommand.GetCommandId();
        }

        public override IEnumerable<long> CreateDataToSubmit()
        {
            return UnroundedCommand.CreateUnroundedDspWords().Select(EzairoCommonMethods.RoundAndMaskDspWord);
        }
    }
}
