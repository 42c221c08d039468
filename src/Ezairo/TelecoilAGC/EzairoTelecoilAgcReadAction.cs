/*
 * Reads the telecoil AGC's live state from the device. It requests two words with one read
 * command, turns the first into a smoothed input level in dB SPL and the second into the AGC gain
 * in dB, and returns both as numeric items. The input level is corrected with the same front-input
 * calibration mean and telecoil offset the submit action uses, which undoes its threshold
 * encoding.
 */
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Ezairo.TelecoilAGC
{
    internal class EzairoTelecoilAgcReadAction : EulearAction
    {
        public static int CommandIdentifier
        {
            get { return 0x810802; }
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.TelecoilAGC.TelecoilAgcReadActionIds.Action);
        }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // The mean of the Y values of the scheme-2 front input calibration points.
            decimal meanInputCalibrationValue = CalibrationScheme2Extensions.Scheme2FrontInputCal(eulearActionParams).Select(p => p.Y).Average();
            decimal telecoilCalibrationGain = EzairoTelecoilAgcModuleDefinition.GetTelecoilGainDifference(eulearActionParams);

            List<PropertyItem> actionResult = new List<PropertyItem>(capacity: 2);
            using (IEnumerator<long> resultEnumerator = eulearActionParams.ConnectionAgent.ReadData(CommandIdentifier, 2).GetEnumerator())
            {
                // The word order is fixed: the first word read is the input level and the second
                // is the gain.
                resultEnumerator.MoveNext();
                actionResult.Add(
                    new NumericPropertyItem(PropertyItemIds.TelecoilAGC.TelecoilAgcReadActionIds.Out.SmoothedInputLevel_dBSPL)
                    {
                        Value = GetInputLevel(resultEnumerator.Current, meanInputCalibrationValue, telecoilCalibrationGain)
                    }
                );

                resultEnumerator.MoveNext();
                actionResult.Add(
                    new NumericPropertyItem(PropertyItemIds.TelecoilAGC.TelecoilAgcReadActionIds.Out.AgcGain_dB)
                    {
                        Value = GetAgcGain(resultEnumerator.Current)
                    }
                );
            }

            return actionResult;
        }

        private static decimal GetInputLevel(long inputLevelDspWord, decimal averageFrontInput, decimal telecoilGainDifference)
        {
            // This inverts the submit action's threshold encoding: a decoded word of 25 with
            // calibration mean 10 and offset 0 gives 25 × 3.01 − 10 + 0 = 65.25, rounded to two
            // places.
            return CommonMath.StandardRound((EzairoTelecoilAgcModuleDefinition.fixedPointType.FixedPointToDecimal(inputLevelDspWord) * 3.01M) - averageFrontInput + telecoilGainDifference, 2);
        }

        private static decimal GetAgcGain(long agcGainDspWord)
        {
            // This inverts the maximum gain encoding: a decoded 5 gives 5 × 3.01 = 15.05 dB.
            return CommonMath.StandardRound(EzairoTelecoilAgcModuleDefinition.fixedPointType.FixedPointToDecimal(agcGainDspWord) * 3.01M, 2);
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
