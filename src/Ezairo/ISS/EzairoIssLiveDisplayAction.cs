/*
 * Public action that reads one status word from the device and reports it as a gain reduction in
 * dB. It returns a single numeric property and has no tags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories;

namespace TorreVik.Eulear.EulearApi.Ezairo.ISS
{
    class EzairoIssLiveDisplayAction : EulearAction
    {
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // Only the first returned word is used.
            IEnumerable<long> readData = eulearActionParams.ConnectionAgent.ReadData(0x8101B2, 1);

            NumericPropertyItem gainReductionProp = new NumericPropertyItem(PropertyItemIds.ISS.IssReadGainReductionActionIds.Out.GainReduction_dB);

            int issSuppressionGain = GetLatchedSuppressionGain(readData.First());

            gainReductionProp.Value = issSuppressionGain;

            return new PropertyItem[] { gainReductionProp };
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.ISS.IssReadGainReductionActionIds.Action);
        }

        /// <summary>
        /// Each unit of the word is scaled to 3 dB. For example, a word of 4 reports 12 dB. The
        /// cast to int keeps only the low 32 bits of the long.
        /// </summary>
        private int GetLatchedSuppressionGain(long readWord)
        {
            return (int)readWord * 3;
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
