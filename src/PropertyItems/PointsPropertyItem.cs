/*
 * Holds a PointCollection built from the given points; Clone passes Value.Clone() to the
 * constructor, which wraps it in another new PointCollection.
 */
using System.Collections.Generic;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.PropertyItems
{
    public class PointsPropertyItem : PropertyItem
    {
        public PointsPropertyItem(string identifier, IEnumerable<Point2D> initialValue)
            : base(identifier)
        {
            Value = new PointCollection(initialValue);
        }
        
        public PointCollection Value { get; private set; }

        public override PropertyItem Clone()
        {
            return new PointsPropertyItem(Identifier, Value.Clone());
        }
    }
}
