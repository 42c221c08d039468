/*
 * Builds the default program-config property group. Beep level and frequency and volume min and
 * max are always present. The two flat-battery beep items are added only when the factory was
 * created with hasFlatBatteryBeeps. Beeps default to 80 dB and 1000 Hz, and both volume limits
 * default to zero.
 */
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories
{
    internal class ProgramConfigPropertyItemFactory
    {
        public ProgramConfigPropertyItemFactory(bool hasFlatBatteryBeeps)
        {
            HasFlatBatteryBeeps = hasFlatBatteryBeeps;
        }

        private bool HasFlatBatteryBeeps { get; set; }

        public PropertyGroup CreateProperties()
        {
            // ReSharper disable BuiltInTypeReferenceStyle
            var items = new List<PropertyItem>
            {
                StandardPropertyItemFactories.CreateNumericItem(PropertyItemIds.Framework.ProgramConfigPropertyItemIds.BeepLevel_dB, initialValue: (decimal)80),
                StandardPropertyItemFactories.CreateNumericItem(PropertyItemIds.Framework.ProgramConfigPropertyItemIds.BeepFrequency_Hz, initialValue: (decimal)1000),
                StandardPropertyItemFactories.CreateNumericItem(PropertyItemIds.Framework.ProgramConfigPropertyItemIds.VolumeMin_dB, initialValue: decimal.Zero),
                StandardPropertyItemFactories.CreateNumericItem(PropertyItemIds.Framework.ProgramConfigPropertyItemIds.VolumeMax_dB, initialValue: decimal.Zero),
            };
            // The flag is fixed per factory. The resulting group under ProgramConfigModule
            // therefore has either four or six items, and the flat-battery pair mirrors the normal
            // beep defaults.
            if (HasFlatBatteryBeeps)
            {
                items.Add(StandardPropertyItemFactories.CreateNumericItem(PropertyItemIds.Framework.ProgramConfigPropertyItemIds.FlatBatteryBeepLevel_dB, initialValue: (decimal)80));
                items.Add(StandardPropertyItemFactories.CreateNumericItem(PropertyItemIds.Framework.ProgramConfigPropertyItemIds.FlatBatteryBeepFrequency_Hz, initialValue: (decimal)1000));
            }
            return new PropertyGroup(PropertyItemIds.Framework.ProgramConfigPropertyItemIds.ProgramConfigModule, items);
            // ReSharper restore BuiltInTypeReferenceStyle
        }
    }
}
