/*
 * Holds mutable settings for one DFBC variant: module id, available and default modes, a record
 * id, and whether the speed exponent is configurable.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.DFBC;

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories
{
    internal class DfbcVersionInfo
    {
        public DfbcVersionInfo()
        {
            // The mode list starts empty rather than null, so Any() works without a null check.
            AvailableModes = Enumerable.Empty<DfbcModeChoice>();
        }

        public string ModulePropertyItemId { get; set; }
        public IEnumerable<DfbcModeChoice> AvailableModes { get; set; }
        public DfbcModeChoice DefaultMode { get; set; }
        public int RecordId { get; set; }
        public bool ConfigurableSpeedExponent { get; set; }
    }
}
