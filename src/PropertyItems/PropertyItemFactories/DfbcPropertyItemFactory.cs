using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.DFBC;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories
{
    /// <summary>
    /// Creates a <see cref="TorreVik.Eulear.EulearApi.PropertyItems.PropertyGroup"/> representing DFBC module properties.
    /// </summary>
    internal class DfbcPropertyItemFactory
    {
        /// <summary>
        /// Produces only the Enabled item, because there are no modes and no speed exponents.
        /// </summary>
        public DfbcPropertyItemFactory(string modulePropertyItemId)
            : this(modulePropertyItemId, Enumerable.Empty<DfbcModeChoice>(), null, null)
        {
        }

        /// <param name="modulePropertyItemId">Module id to use, e.g. TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.PLN.PlnPropertyItemIds.ModuleId</param>
        /// <param name="availableModes">The choice of DFBC available to the module</param>
        /// <param name="defaultMode">The choice of the default mode, or null to allow the module default</param>
        /// <param name="fastAndSlowSpeedExponent">First is two times the loudness modulation rate, second is half the loudness modulation rate, or null</param>
        public DfbcPropertyItemFactory(string modulePropertyItemId, IEnumerable<DfbcModeChoice> availableModes, DfbcModeChoice defaultMode, Tuple<decimal, decimal> fastAndSlowSpeedExponent)
        {
            ModulePropertyItemId = modulePropertyItemId;
            // Copied into a list, so later changes to the caller's sequence do not change the
            // items created.
            AvailableModes = availableModes.ToList();
            DefaultMode = defaultMode;
            FastAndSlowSpeedExponent = fastAndSlowSpeedExponent;
        }

        private string ModulePropertyItemId { get; set; }
        private IEnumerable<DfbcModeChoice> AvailableModes { get; set; }
        private DfbcModeChoice DefaultMode { get; set; }
        private Tuple<decimal, decimal> FastAndSlowSpeedExponent { get; set; }

        public PropertyGroup CreateProperties()
        {
            var items = new List<PropertyItem>() { StandardPropertyItemFactories.CreateBooleanItem(DfbcPropertyItemIds.Enabled, false) };
            // The mode choice is emitted only when at least one mode is available. A null default
            // mode is passed through unchanged.
            if (AvailableModes.Any())
                items.Add(new ChoicePropertyItem(DfbcPropertyItemIds.Mode, AvailableModes.Cast<Choice>(), DefaultMode));
            // Both exponent items are added together or not at all, with Item1 for fast mode and
            // Item2 for slow mode.
            if (FastAndSlowSpeedExponent != null)
            {
                items.Add(new NumericPropertyItem(DfbcPropertyItemIds.FastModeAdaptationExponentLimit) { Value = FastAndSlowSpeedExponent.Item1 });
                items.Add(new NumericPropertyItem(DfbcPropertyItemIds.SlowModeAdaptationExponent) { Value = FastAndSlowSpeedExponent.Item2 });
            }

            return new PropertyGroup(ModulePropertyItemId, items);
        }
    }
}
