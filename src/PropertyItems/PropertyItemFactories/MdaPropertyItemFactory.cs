/*
 * Builds the MDA module group, which holds a single byte-array item of the configured length with
 * every byte set to zero.
 */
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MDA;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories
{
    /// <summary>
    /// Creates a PropertyGroup representing MDA module properties
    /// </summary>
    internal class MdaPropertyItemFactory
    {
        public MdaPropertyItemFactory(int numberOfMdaBytes)
        {
            NumberOfMdaBytes = numberOfMdaBytes;
        }

        private int NumberOfMdaBytes { get; set; }

        public PropertyGroup CreateProperties()
        {
            // A length of zero gives an empty array, and a negative length makes Enumerable.Repeat
            // throw ArgumentOutOfRangeException.
            var mdaDataBytes = new BytesPropertyItem(MdaPropertyItemIds.MdaData, Enumerable.Repeat((byte)0, NumberOfMdaBytes));

            var moduleItem = new PropertyGroup(MdaPropertyItemIds.MdaModule, new BytesPropertyItem[] { mdaDataBytes });
            return moduleItem;
        }
    }
}
