/*
 * Version 2 of the AFS submit action; it reuses the base DoAction and differs only in how the
 * calculator is built. It reads the same inputs as version 1, plus the phase change threshold and
 * detection time. It hands all of them to EzairoAfs2Calculator, validates them and returns the
 * resulting submit command data. Constructor arguments pass straight to the base, which keeps them
 * in NumFftBins and SampleRate.
 */
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.AFS;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.AFS
{
    internal class EzairoAfs2SubmitAction : EzairoAfs1SubmitAction
    {
        public EzairoAfs2SubmitAction(int numFftBins, decimal sampleRate) : base(numFftBins, sampleRate)
        {
        }

        protected override EzairoAfs1Calculator.AfsSubCommand ValidateAndGetSubmitCommandData(EulearActionParams eulearActionParams)
        {
            var afsModule = eulearActionParams.PropertyToActOn[AfsPropertyItemIds.AfsModule];

            var enabled = afsModule[AfsPropertyItemIds.Enabled].AsBool();
            var low = (int) afsModule[AfsPropertyItemIds.LowFrequencyHz].GetDecimal();
            var high = (int) afsModule[AfsPropertyItemIds.HighFrequencyHz].GetDecimal();
            var suppressionTime = (int) afsModule[AfsPropertyItemIds.SuppressionTime_s].GetDecimal();
            // One maps to 1 and any other choice maps to 2, matching version 1.
            var mode = ((AfsModeChoice) afsModule[AfsPropertyItemIds.Mode].AsChoice().Value).Equals(AfsModeChoice.One)
                ? 1
                : 2;
            var phaseChangeThreshold = (int) afsModule[AfsPropertyItemIds.PhaseChangeThreshold].GetDecimal();
            var detectionTimeFftWindows = (int) afsModule[AfsPropertyItemIds.DetectionTimeFftWindows].GetDecimal();
            
            var inputs = new EzairoAfs2Calculator(NumFftBins, SampleRate, enabled, low, high, suppressionTime, mode, phaseChangeThreshold, detectionTimeFftWindows);
            inputs.Validate();

            return inputs.GetSubmitCommandData();
        }
    }
}
