using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.ISS;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories
{
    /// <summary>
    /// Creates a <see cref="TorreVik.Eulear.EulearApi.PropertyItems.PropertyGroup"/> representing module properties.
    /// Hides details of what items are needed to specify a module.
    /// </summary>
    internal class IssPropertyItemFactory
    {
        /// <summary>
        /// Impulse suppression starts disabled, with a threshold of 80 dB SPL.
        /// </summary>
        public PropertyGroup CreateProperties()
        {
            PropertyItem[] items =
            {
                StandardPropertyItemFactories.CreateBooleanItem(IssPropertyItemIds.Enabled, false),
                StandardPropertyItemFactories.CreateNumericItem(IssPropertyItemIds.Threshold_dBSPL, 80)
            };
            return new PropertyGroup(IssPropertyItemIds.IssModule, items);
        }
    }
}
