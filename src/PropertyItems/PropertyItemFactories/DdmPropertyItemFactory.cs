/*
 * Builds the default DDM module group as a flat list of numeric, boolean and choice items. The
 * mode defaults to the adaptive directional microphone choice and the fixed polar pattern to
 * omnidirectional. One extra boolean item is appended only when the constructor flag is set, and
 * that flag is off by default.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.DDM;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories
{
    internal class DdmPropertyItemFactory
    {
        public DdmPropertyItemFactory(bool includeOmniThresholdAppliesToFdm = false)
        {
            IncludeOmniThresholdAppliesToFdm = includeOmniThresholdAppliesToFdm;
        }

        private bool IncludeOmniThresholdAppliesToFdm { get; set; }

        public PropertyGroup CreateProperties()
        {
            var items = new List<PropertyItem>
            {
                StandardPropertyItemFactories.CreateNumericItem(DdmPropertyItemIds.OmniThreshold_dBSPL, 65),
                StandardPropertyItemFactories.CreateNumericItem(DdmPropertyItemIds.OpenEarModeCutoffFrequency_Hz, 1500),
                StandardPropertyItemFactories.CreateBooleanItem(DdmPropertyItemIds.OpenEarModeEnabled, true),
                new ChoicePropertyItem(DdmPropertyItemIds.DdmMode, DdmModeChoice.AllChoices.Cast<Choice>(), DdmModeChoice.AdaptiveDirectionalMic),
                new ChoicePropertyItem(DdmPropertyItemIds.FixedPolarPattern, PolarPatternChoice.AllChoices.Cast<Choice>(), PolarPatternChoice.OmniDirectional),
                StandardPropertyItemFactories.CreateNumericItem(DdmPropertyItemIds.CompensatingFilterCutoffFrequency_Hz, 159),
                StandardPropertyItemFactories.CreateNumericItem(DdmPropertyItemIds.AdaptionFilterTimeConstant_ms, 512)
            };
            // This item is added after the fixed list, so when it is present it is the last child
            // of the module group.
            if (IncludeOmniThresholdAppliesToFdm)
                items.Add(StandardPropertyItemFactories.CreateBooleanItem(DdmPropertyItemIds.OmniThresholdAppliesToFixedDirectionalMic, true));
            var moduleItem = new PropertyGroup(DdmPropertyItemIds.DdmModule, items);
            return moduleItem;
        }
    }
}
