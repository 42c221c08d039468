using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;
using TorreVik.Eulear.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi
{
    #region ACTION

    /// <summary>
    /// Builds the total gain adjustment per FFT bin by adding the results of every action tagged as
    /// a gain adjust action, starting from zero in each bin.
    /// </summary>
    internal class GetGainAdjustAction : EulearAction
    {
        public GetGainAdjustAction(int numFftBins)
        {
            NumFftBins = numFftBins;
        }

        public int NumFftBins { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            IEnumerable<EulearAction> gainAdjustActions = eulearActionParams.ActionStore.GetEulearActionsWithTag(StandardTags.GainAdjustAction);

            var gainAdjustCollection = new NumericCollectionPropertyItem(GetGainAdjustActionIds.Out.GainAdjusts_dB);
            // Starting from NumFftBins zeros means the result is all zeros when no tagged actions
            // exist.
            gainAdjustCollection.Values.AddRange(Enumerable.Repeat(decimal.Zero, NumFftBins));

            foreach (EulearAction gainAdjustEulearAction in gainAdjustActions)
            {
                // The definition is built only to name the action in error messages.
                string actionId = gainAdjustEulearAction.CreateActionDefinition().Identifier;
                if (!(gainAdjustEulearAction is GainAdjustAction))
                {
                    throw new InvalidOperationException("Action '" + actionId + "' tagged as gain adjust action but is not of type GainAdjustAction");
                }

                var currentGainAdjust = ((GainAdjustAction)gainAdjustEulearAction).GetGainAdjust(eulearActionParams, NumFftBins).ToList();
                // Each action must return exactly NumFftBins values; otherwise the sum below would
                // be misaligned.
                if (currentGainAdjust.Count != gainAdjustCollection.Values.Count)
                {
                    throw new InvalidOperationException("GainAdjustAction '" + actionId + "' returned mismatched gain adjust count");
                }

                // Adds bin by bin. With 4 bins, [1, 0, 0, 2] plus [0.5, 0, 1, 0] gives [1.5, 0, 1,
                // 2].
                for (int count = 0; count < gainAdjustCollection.Values.Count; count++)
                {
                    gainAdjustCollection.Values[count] += currentGainAdjust[count];
                }
            }

            return new[] { gainAdjustCollection };
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(GetGainAdjustActionIds.Action);
        }

        public override bool IsPublic()
        {
            return false;
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }
    }

    #endregion
}
