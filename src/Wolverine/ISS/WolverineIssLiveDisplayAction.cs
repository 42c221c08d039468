/*
 * Reads the current gain reduction from the device and reports it in dB as a single public numeric
 * property. It takes three words with command 0xfd and unpacks them as 20-bit values. Only the
 * first unpacked value is used. That value is scaled by -6.02/4096 and rounded to an integer.
 */
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;
using TorreVik.Eulear.Utilities.WordRepacker;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Wolverine.ISS
{
    internal class WolverineIssLiveDisplayAction : EulearAction
    {
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            IEnumerable<long> reductionAmountResult = eulearActionParams.ConnectionAgent.ReadData(0xfd, 3);

            NumericPropertyItem numericPropertyItem = new NumericPropertyItem(PropertyItemIds.ISS.IssReadGainReductionActionIds.Out.GainReduction_dB);
            IEnumerable<long> unpacked = Word20BitToBytes.Unpack(reductionAmountResult);
            // Negating the scale turns a negative fixed-point value into a positive reduction. For
            // example, a decoded value of -8192 gives -8192 × -6.02 / 4096 = 12.04, which rounds
            // to 12.
            int gainReductionInt = (int)CommonMath.StandardRound(FixedPointType.S19F0.FixedPointToDecimal(unpacked.ElementAt(0)) * -6.02m / 4096m);
            numericPropertyItem.Value = gainReductionInt;

            return new[] { numericPropertyItem };
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.ISS.IssReadGainReductionActionIds.Action);
        }

        public override bool IsPublic()
        {
            return true;
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }
    }
}
