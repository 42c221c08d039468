/*
 * Groups child items keyed by identifier and acts as the inner node of hierarchical lookups: the
 * base indexer calls GetChildPropertyItemByIdentifier once per path segment, and this class
 * answers with the named child or PropertyItem.Null. Null answers every further segment with
 * itself, so a missing segment anywhere ends in Null instead of an exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.PropertyItems
{
    public class PropertyGroup : PropertyItem, IEnumerable<PropertyItem>
    {
        private readonly Dictionary<string, PropertyItem> childPropertyItems;

        public PropertyGroup(string identifier)
            :this(identifier, new PropertyItem[] {})
        {
        }

        public PropertyGroup(string identifier, IEnumerable<PropertyItem> childProperties)
            : base(identifier)
        {
            if (childProperties == null) { throw new ArgumentNullException("childProperties"); }

            // ToDictionary throws ArgumentException when two children share an identifier.
            childPropertyItems = childProperties.ToDictionary(propItem => propItem.Identifier, propItem => propItem);
        }

        public override PropertyItem Clone()
        {
            // The Select is lazy and runs once, when the new group's constructor builds its
            // dictionary.
            var clonedChildren = this.Select(property => property.Clone());
            return new PropertyGroup(Identifier, clonedChildren);
        }

        protected override PropertyItem GetChildPropertyItemByIdentifier(string identifier)
        {
            return GetPropertyItemByName(identifier);
        }

        public IEnumerator<PropertyItem> GetEnumerator()
        {
            // Enumeration order is the dictionary's, which is not guaranteed to match the order
            // the children were given in.
            return childPropertyItems.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private PropertyItem GetPropertyItemByName(string identifier)
        {
            if (!childPropertyItems.ContainsKey(identifier))
            {
                return PropertyItem.Null;
            }

            return childPropertyItems[identifier];
        }
    }
}
