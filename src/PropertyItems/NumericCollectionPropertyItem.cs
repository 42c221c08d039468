/*
 * Stores a mutable list of decimals; Clone copies each element into the new item's own collection,
 * so later edits to either list leave the other unchanged.
 */
using System.Collections.ObjectModel;

namespace TorreVik.Eulear.EulearApi.PropertyItems
{
    public class NumericCollectionPropertyItem : PropertyItem
    {
        public NumericCollectionPropertyItem(string identifier)
            : base(identifier)
        {
        }
        
        /// <summary>
        /// Readonly reference; contents change only through Values.
        /// </summary>
        private readonly Collection<decimal> values = new Collection<decimal>();

        public Collection<decimal> Values
        {
            get { return values; }
        }

        public override PropertyItem Clone()
        {
            var cloned = new NumericCollectionPropertyItem(Identifier);
            foreach (var num in values)
            {
                cloned.values.Add(num);
            }
            return cloned;
        }
    }
}
