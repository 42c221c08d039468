/*
 * Property item holding a single string; Clone copies the identifier and shares the immutable
 * string value.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems
{
    public class StringPropertyItem : PropertyItem
    {
        public StringPropertyItem(string identifier) : base(identifier)
        {
        }

        public string Value { get; set; }

        public override PropertyItem Clone()
        {
            return new StringPropertyItem(Identifier)
            {
                Value = Value
            };
        }
    }

}
