/*
 * Builds default WNR property groups in three shapes. The basic group holds enabled, suppression
 * strength and dual-mic mode. The WNR2 group adds a dual-mic chi-squared threshold of 2.0 and a 75
 * dBSPL detection threshold. The advanced group mixes fixed items with values from a WnrPreset.
 * Booleans default to false, and suppression strength defaults to Medium. The basic and WNR2
 * groups share the module id WnrModule, while the advanced group uses WnrAdvancedModule.
 */
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories
{
    internal class WnrPropertyItemFactory
    {
        public PropertyGroup CreateWnrProperties()
        {
            // All three entries are ChoicePropertyItems, so new[] infers that element type. The
            // other methods mix in numeric items and need an explicit PropertyItem[].
            var propertyItems = new[]
            {
                StandardPropertyItemFactories.CreateBooleanItem(PropertyItemIds.WNR.WnrPropertyItemIds.Enabled, false), 
                CreateSuppressionStrengthPropertyItem(),
                StandardPropertyItemFactories.CreateBooleanItem(PropertyItemIds.WNR.WnrPropertyItemIds.DualMicModeEnabled, false),
            };
            return new PropertyGroup(PropertyItemIds.WNR.WnrPropertyItemIds.WnrModule, propertyItems);
        }

        public PropertyGroup CreateWnr2Properties()
        {
            var propertyItems = new PropertyItem[]
            {
                StandardPropertyItemFactories.CreateBooleanItem(PropertyItemIds.WNR.WnrPropertyItemIds.Enabled, false), 
                CreateSuppressionStrengthPropertyItem(),
                StandardPropertyItemFactories.CreateBooleanItem(PropertyItemIds.WNR.WnrPropertyItemIds.DualMicModeEnabled, false), 
                StandardPropertyItemFactories.CreateNumericItem(PropertyItemIds.WNR.WnrPropertyItemIds.DualMicDetectionChiSquaredThreshold, 2.0m),
                StandardPropertyItemFactories.CreateNumericItem(PropertyItemIds.WNR.WnrPropertyItemIds.DualMicDetectionThreshold_dBSPL, 75)
            };
            return new PropertyGroup(PropertyItemIds.WNR.WnrPropertyItemIds.WnrModule, propertyItems);
        }

        /// <summary>
        /// The preset supplies the low-frequency suppression bin count, the single-mic thresholds,
        /// both compression ratios and the knee points. The remaining items are fixed, including a
        /// 200 ms suppression time constant.
        /// </summary>
        public PropertyGroup CreateWnr2AdvancedProperties(WnrPreset wnrPreset)
        {
            var propertyItems = new PropertyItem[]
            {
                StandardPropertyItemFactories.CreateBooleanItem(PropertyItemIds.WNR.WnrAdvancedPropertyItemIds.Enabled, false),
                StandardPropertyItemFactories.CreateBooleanItem(PropertyItemIds.WNR.WnrAdvancedPropertyItemIds.DualMicModeEnabled, false), 
                StandardPropertyItemFactories.CreateNumericItem(PropertyItemIds.WNR.WnrAdvancedPropertyItemIds.DualMicDetectionChiSquaredThreshold, 2.0m),
                StandardPropertyItemFactories.CreateNumericItem(PropertyItemIds.WNR.WnrAdvancedPropertyItemIds.DualMicDetectionThreshold_dBSPL, 75),
                StandardPropertyItemFactories.CreateNumericItem(PropertyItemIds.WNR.WnrAdvancedPropertyItemIds.SuppressionTimeConstant_ms, 200),
                StandardPropertyItemFactories.CreateNumericItem(PropertyItemIds.WNR.WnrAdvancedPropertyItemIds.NumberOfLowFrequencySuppressionBins, wnrPreset.NumLowFrequencySuppressionBins),
                CreateSingleMicDetectionThresholdsGroup(wnrPreset.SingleMicDetectionThresholds),
                StandardPropertyItemFactories.CreateNumericItem(PropertyItemIds.WNR.WnrAdvancedPropertyItemIds.LowFrequencyCompressionRatio, wnrPreset.LowFrequencyCompressionRatio),
                StandardPropertyItemFactories.CreateNumericItem(PropertyItemIds.WNR.WnrAdvancedPropertyItemIds.HighFrequencyCompressionRatio, wnrPreset.HighFrequencyCompressionRatio),
                CreateCompressionKneePointsGroup(wnrPreset.KneePoints)
            };
            return new PropertyGroup(PropertyItemIds.WNR.WnrAdvancedPropertyItemIds.WnrAdvancedModule, propertyItems);
        }

        private static PropertyGroup CreateSingleMicDetectionThresholdsGroup(IEnumerable<int> singleMicDetectionThresholds)
        {
            // Each threshold becomes a numeric item named by its position. For example, {60, 65,
            // 70} gives "0"=60, "1"=65 and "2"=70, and an empty sequence gives an empty group.
            var pitems = singleMicDetectionThresholds.Select ((x, i) => new NumericPropertyItem (i.ToString ()) { Value = x });
            return new PropertyGroup (PropertyItemIds.WNR.WnrAdvancedPropertyItemIds.SingleMicDetectionThresholds_dBSPL, pitems);
        }

        private static PropertyGroup CreateCompressionKneePointsGroup (IEnumerable<int> compressionKneePoints)
        {
            // Knee points are named by position the same way as the thresholds above.
            var pitems = compressionKneePoints.Select ((x, i) => new NumericPropertyItem (i.ToString ()) { Value = x });
            return new PropertyGroup (PropertyItemIds.WNR.WnrAdvancedPropertyItemIds.CompressionKneePoints_dBSPL, pitems);
        }

        private static ChoicePropertyItem CreateSuppressionStrengthPropertyItem()
        {
            // A new item is built on each call, so the basic and WNR2 groups never hold the same
            // item object.
            return new ChoicePropertyItem(PropertyItemIds.WNR.WnrPropertyItemIds.SuppressionStrength, Choices.WnrSuppressionStrengthChoice.AllChoices.Cast<Choices.Choice>(), Choices.WnrSuppressionStrengthChoice.Medium);
        }
    }
}
