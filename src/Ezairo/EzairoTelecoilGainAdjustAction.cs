/*
 * Supplies telecoil gain correction: when the program being acted on uses the telecoil input,
 * every FFT bin gets the telecoil sensitivity from calibration, and otherwise every bin gets zero.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo
{
    using System.Collections.Generic;
    using System.Linq;
    using EulearApi.PropertyItems;
    using EulearApi.PropertyItems.PropertyItemIds.Framework;

    internal class EzairoTelecoilGainAdjustAction : GainAdjustAction
    {
        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(StandardPropertyItemIds.TelecoilModule + StandardInternalActionIds.GainAdjustActionSuffix);
        }

        public override IEnumerable<decimal> GetGainAdjust(EulearActionParams eulearActionParams, int numFftBins)
        {
            // The program's input choice decides whether any correction applies.
            var inputForPropertiesBeingActedOn = eulearActionParams.PropertyToActOn[StandardPropertyItemIds.InputModule].AsChoice().Value.ChoiceIdentifier;

            decimal gainAdjustVal = 0;
            if (inputForPropertiesBeingActedOn == StandardPropertyItemIds.TelecoilModule)
            {
                gainAdjustVal = eulearActionParams.DeviceToActOn.Properties[StandardPropertyItemIds.CalibrationModule][CalibrationScheme2PropertyItemIds.TelecoilSensitivity_dB].GetDecimal();
            }

            // The result always has numFftBins entries, all equal; for example, 3 dB over 4 bins
            // gives 3, 3, 3, 3.
            return Enumerable.Repeat(gainAdjustVal, numFftBins);
        }
    }
}
