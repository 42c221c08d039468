/*
 * Supplies per-bin gain adjustment for one input module. When the program has this module
 * selected, it returns the device's calibrated telecoil sensitivity once for each FFT bin.
 * Otherwise it returns zeros.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi.Wolverine
{
    internal class WolverineTelecoilSensitivityGainAdjustAction : GainAdjustAction
    {
        public WolverineTelecoilSensitivityGainAdjustAction(string inputModuleIdentifier)
        {
            InputModuleIdentifier = inputModuleIdentifier;
        }

        public string InputModuleIdentifier { get; private set; }

        public override PropertyGroup CreateActionDefinition()
        {
            // The action id is the input module id followed by the standard gain-adjust suffix.
            return new PropertyGroup(InputModuleIdentifier + 
                PropertyItemIds.Framework.StandardInternalActionIds.GainAdjustActionSuffix);
        }

        public override IEnumerable<decimal> GetGainAdjust(EulearActionParams eulearActionParams, int numFftBins)
        {
            string inputModuleIdentifier = eulearActionParams.PropertyToActOn[
                PropertyItemIds.Framework.StandardPropertyItemIds.InputModule]
                .AsChoice().Value.ChoiceIdentifier;

            decimal dbSens = 0;
            if (inputModuleIdentifier == InputModuleIdentifier)
            {
                // Uses the first value of the telecoil sensitivity calibration entry in the
                // device's calibration module.
                dbSens = eulearActionParams.DeviceToActOn.Properties[
                    PropertyItemIds.Framework.StandardPropertyItemIds.CalibrationModule][CalibrationIdsScheme1.CalibrationIdTelecoilSensitivity.ToString()]
                    .AsNumericCollection().Values.First();
            }
            // The same value repeats for every bin, so the result has numFftBins entries.
            return Enumerable.Repeat(dbSens, numFftBins);
        }
    }
}
