/*
 * Base for actions that give one gain adjustment per FFT bin. GetGainAdjustAction finds them by
 * the GainAdjustAction tag and adds their values together. They are not public, and running one as
 * a normal action throws.
 */
using TorreVik.Eulear.EulearApi.PropertyItems;
using System;
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi
{
    internal abstract class GainAdjustAction : EulearAction
    {
        public abstract IEnumerable<decimal> GetGainAdjust(EulearActionParams eulearActionParams, int numFftBins);

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            throw new InvalidOperationException("Invalid operation. GainAdjustAction should not be invoked as regular action");
        }

        public override bool IsPublic()
        {
            return false;
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.GainAdjustAction };
        }
    }
}
