/*
 * Holds one settable decimal under an identifier; Clone copies the identifier and current value
 * into a new item.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems
{
    public class NumericPropertyItem : PropertyItem
    {
        public NumericPropertyItem(string identifier)
            : base(identifier)
        {
        }

        public decimal Value { get; set; }

        public override PropertyItem Clone()
        {
            return new NumericPropertyItem(Identifier) { Value = Value };
        }
    }
}
