using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TorreVik.Eulear.Utilities
{
    /// <summary>
    /// A KeyedCollection whose key is taken from each item by the given selector. Adding two
    /// items with the same key throws ArgumentException.
    /// </summary>
    public class ConcreteKeyedCollection<TKey, TItem> : KeyedCollection<TKey, TItem>
    {
        private readonly Func<TItem, TKey> keySelector;

        public ConcreteKeyedCollection(IEnumerable<TItem> items, Func<TItem, TKey> keySelector)
        {
            this.keySelector = keySelector;
            foreach (var item in items)
            {
                Add(item);
            }
        }

        protected override TKey GetKeyForItem(TItem item)
        {
            return keySelector(item);
        }
    }
}
