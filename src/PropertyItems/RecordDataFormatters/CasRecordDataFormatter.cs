/*
 * Base for formatters bound to one CasModule item: subclasses return record data as a sequence of
 * ints and apply such a sequence back. ListHelper reads a list front to back through one cursor
 * shared by NextItem and NextItems.
 */
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi.PropertyItems.RecordDataFormatters
{
    internal abstract class CasRecordDataFormatter
    {
        public PropertyItem CasModule { get; private set; }

        protected CasRecordDataFormatter(PropertyItem casModule)
        {
            CasModule = casModule;
        }

        public abstract IEnumerable<int> GetRecordData();

        public abstract void SetFromRecordData(IEnumerable<int> recordData);

        public class ListHelper<T>
        {
            public ListHelper(List<T> items)
            {
                Items = items;
            }

            private List<T> Items { get; set; }
            private int NextIndex { get; set; } = 0;

            public T NextItem()
            {
                return Items[NextIndex++];
            }

            public List<T> NextItems(int numItems)
            {
                // GetRange throws if fewer than numItems remain. With five items, NextItems(2)
                // returns items 0 and 1, and the next NextItem call returns item 2.
                List<T> result = Items.GetRange(NextIndex, numItems);
                NextIndex += numItems;
                return result;
            }
        }
    }
}
