/*
 * Turns property items into a single string and flattens nested property groups into pairs of
 * dotted path and leaf item. ValueAsString checks the runtime type in a fixed order and joins
 * collection values with commas. Any type it does not recognise makes it throw. Each Flatten
 * overload walks a group recursively and builds every child's path from its parent's path. The
 * predicate overloads also drop any item, or any whole subtree, that the predicate rejects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;

namespace DORRAVEL.Eulear.PropertyItems
{
    public static class DorravelPropertyItemExtensions
    {
        /// <summary>
        ///     Gets the value of this property in its serialised form
        /// </summary>
        /// <returns></returns>
        public static string ValueAsString(this PropertyItem property)
        {
            // The type checks run top to bottom and the first match wins, so putting a more
            // specific type after a broader one changes the output.
            if (property is BytesPropertyItem)
            {
                return string.Join(",", property.AsBytes().Values);
            }

            if (property is NumericCollectionPropertyItem)
            {
                return string.Join(",", property.AsNumericCollection().Values);
            }

            if (property is PointsPropertyItem)
            {
                // Each point becomes "X Y" and points are separated by commas, so (1,2) and (3,4)
                // give "1 2,3 4".
                return string.Join(",", property.AsPoints().Value.Select(p => $"{p.X} {p.Y}"));
            }

            if (property is ChoicePropertyItem) // Must come before check for enum because choices might be enums
            {
                return property.AsChoice().Value.ToString();
            }

            if (property is NumericPropertyItem)
            {
                return property.AsNumeric().Value.ToString();
            }

            if(property is SerialisedPropertyItem)
            {
                return ((SerialisedPropertyItem)property).SerialisedValue;
            }

            // Some known invariants just for safety
            if(property is StringPropertyItem sp)
            {
                return sp.Value;
            }

            if(property is VersionPropertyItem vp)
            {
                return vp.Value.ToString();
            }

            // Any property type not matched above ends here, including groups and any custom item
            // type.
            throw new NotImplementedException($"Setting property values for type {property.GetType()} is not implemented");
        }

        public static IEnumerable<KeyValuePair<string, PropertyItem>> Flatten(this PropertyGroup parent)
        {
            return Flatten(parent, (string)null);
        }

        public static IEnumerable<KeyValuePair<string, PropertyItem>> Flatten(this PropertyGroup parent, string rootIdentifier)
        {
            // A null or empty root produces no leading dot. A root "A" with child "B" yields the
            // path "A.B", and a grandchild "C" yields "A.B.C".
            var currentIdentifier = string.IsNullOrEmpty(rootIdentifier) ? string.Empty : rootIdentifier + ".";

            // Groups are never yielded themselves, only the leaves beneath them, and each leaf
            // carries its full dotted path.
            return parent.SelectMany(i => i is PropertyGroup group 
                ? group.Flatten(currentIdentifier + i.Identifier) 
                : new[] { new KeyValuePair<string, PropertyItem>(currentIdentifier + i.Identifier, i) });
        }

        public static IEnumerable<KeyValuePair<string, PropertyItem>> Flatten(this PropertyGroup parent, Func<string, PropertyItem, bool> predicate)
        {
            return Flatten(parent, null, predicate);
        }

        public static IEnumerable<KeyValuePair<string, PropertyItem>> Flatten(this PropertyGroup parent, string rootIdentifier, Func<string, PropertyItem, bool> predicate)
        {
            // This method returns the query without using yield, so a null predicate throws at
            // call time rather than on enumeration.
            if(predicate == null)
            {
                throw new ArgumentNullException(nameof(predicate));
            }

            var currentIdentifier = string.IsNullOrEmpty(rootIdentifier) ? string.Empty : rootIdentifier + ".";

            return parent.SelectMany(i =>
            {
                // The predicate sees the full path of each item. Rejecting a group skips its whole
                // subtree without visiting any of its children.
                if (!predicate(currentIdentifier + i.Identifier, i))
                {
                    return Enumerable.Empty<KeyValuePair<string, PropertyItem>>();
                }
                // The predicate is passed on, so descendants of an accepted group are filtered
                // the same way at every level.
                return i is PropertyGroup group
                    ? group.Flatten(currentIdentifier + i.Identifier, predicate)
                    : new[] {new KeyValuePair<string, PropertyItem>(currentIdentifier + i.Identifier, i)};
            });
        }
    }
}
