/*
 * Maps each concrete property item class to a caller-supplied value of type T and finds that value
 * from an item's runtime type. The match is on the exact type, so a subclass of one of the eight
 * listed types is not found and the indexer throws InvalidOperationException. A null item fails in
 * GetType with NullReferenceException.
 */
using System;
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi.PropertyItems
{
    public class PropertyItemTypeLookup<T>
    {
        private readonly Dictionary<Type, T> lookupByType;

        public PropertyItemTypeLookup(T forPropertyGroup, T forNumericPropertyItem, T forChoicePropertyItem, T forBytesPropertyItem, T forPointsPropertyItem, T forNumericCollectionPropertyItem, T forStringPropertyItem, T forVersionPropertyItem)
        {
            // The keys are eight distinct types, so the initializer cannot raise a duplicate-key
            // error.
            lookupByType = new Dictionary<Type, T>()
            {
                {typeof (PropertyGroup), forPropertyGroup},
                {typeof (NumericPropertyItem), forNumericPropertyItem},
                {typeof (ChoicePropertyItem), forChoicePropertyItem},
                {typeof (BytesPropertyItem), forBytesPropertyItem},
                {typeof (PointsPropertyItem), forPointsPropertyItem},
                {typeof (NumericCollectionPropertyItem), forNumericCollectionPropertyItem},
                {typeof (StringPropertyItem), forStringPropertyItem},
                {typeof (VersionPropertyItem), forVersionPropertyItem}
            };
        }

        public T this[PropertyItem pi]
        {
            get
            {
                if (! lookupByType.TryGetValue(pi.GetType(), out T result))
                {
                    throw new InvalidOperationException("PropertyItemTypeLookup: Unhandled type: " + pi.GetType());
                }

                return result;
            }
        }
    }
}
