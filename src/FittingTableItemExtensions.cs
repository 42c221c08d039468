/*
 * Merges new fitting-table records into an existing set and returns the result sorted by ID. New
 * records with null data remove existing records with that ID. New records with data replace
 * existing records with the same ID, or are added if none exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi
{
    internal static class FittingTableItemExtensions
    {
        /// <summary>
        /// Example: existing IDs {1, 2, 3} and new {2 with data, 3 null, 5 with data}. Removing 3
        /// leaves {1, 2}, replacing 2 and adding 5 gives {1, new 2, 5}, and sorting keeps that
        /// order.
        /// </summary>
        public static IEnumerable<FittingTableItem> MergeWith(this IEnumerable<FittingTableItem> existingFittingTable, IEnumerable<FittingTableItem> newFittingTableItems)
        {
            var newFittingTableItemsList = newFittingTableItems.ToList();

            IEnumerable<FittingTableItem> newEntries = newFittingTableItemsList.Where(x => x.RecordData != null);
            IEnumerable<int> replaceRecordIds = newFittingTableItemsList.Where(x => x.RecordData == null).GetRecordIds();

            return WithoutRecordIds(existingFittingTable, replaceRecordIds).ReplacedOrConcatWith(newEntries).SortedByRecordId();
        }

        private static IEnumerable<int> GetRecordIds(this IEnumerable<FittingTableItem> fittingTableItems)
        {
            return fittingTableItems.Select(x => x.RecordId);
        }

        private static IEnumerable<FittingTableItem> WithoutRecordIds(this IEnumerable<FittingTableItem> fittingTableItems, IEnumerable<int> recordIds)
        {
            return fittingTableItems.Where(x => !recordIds.Contains(x.RecordId));
        }

        private static IEnumerable<FittingTableItem> ReplacedOrConcatWith(this IEnumerable<FittingTableItem> fittingTableItems, IEnumerable<FittingTableItem> toReplaceOrConcatWith)
        {
            IEnumerable<int> toReplaceRecordIds = toReplaceOrConcatWith.GetRecordIds();

            return fittingTableItems.WithoutRecordIds(toReplaceRecordIds).Concat(toReplaceOrConcatWith);
        }

        private static IEnumerable<FittingTableItem> SortedByRecordId(this IEnumerable<FittingTableItem> fittingTableItems)
        {
            // ToList forces the deferred Where and Concat steps above, so the new items are
            // enumerated here rather than at the call site.
            var result = fittingTableItems.ToList();
            result.Sort((lhs, rhs) => lhs.RecordId - rhs.RecordId);
            return result;
        }
    }
}
