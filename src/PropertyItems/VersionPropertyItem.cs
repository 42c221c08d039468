/*
 * Property item holding a System.Version; Clone shares the Version instance, which cannot change
 * because Version is immutable.
 */
using System;

namespace TorreVik.Eulear.EulearApi.PropertyItems
{
    public class VersionPropertyItem : PropertyItem
    {
        public VersionPropertyItem(string identifier) : base(identifier)
        {
        }

        public Version Value { get; set; }

        public override PropertyItem Clone()
        {
            return new VersionPropertyItem(Identifier)
            {
                Value = Value
            };
        }
    }
}
