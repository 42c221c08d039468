/*
 * Caches the last data sent for each command id so that callers can skip resending identical data.
 * Caching starts disabled. While it is disabled, Set, CopyData and ReplaceWith do nothing,
 * IsAlreadySent returns false and DataFor returns empty. Clear always empties the cache, and
 * turning IsEnabled off does not discard entries already stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.History
{
    internal class CommandHistoryImpl : CommandHistory
    {
        private bool _isEnabled;
        /// <summary>
        /// Maps a command id to a copy of the data last recorded for it.
        /// </summary>
        private readonly Dictionary<long, List<long>> _commandHistory = new Dictionary<long, List<long>>();

        public CommandHistoryImpl(string id) : base(id)
        {
            _isEnabled = false;
        }

        public CommandHistoryImpl() : this(string.Empty)
        {
        }

        public override bool IsEnabled
        {
            get => _isEnabled;
            set => _isEnabled = value;
        }

        public override void Clear()
        {
            _commandHistory.Clear();
        }

        public override bool IsAlreadySent(long commandId, IEnumerable<long> data)
        {
            // True only when caching is enabled, an entry exists and the data matches it element
            // by element in order. For example, a stored [1, 2] matches [1, 2] but not [2, 1] or
            // [1, 2, 3].
            return IsEnabled && _commandHistory.ContainsKey(commandId) && _commandHistory[commandId].SequenceEqual(data);
        }

        public override void Set(long commandId, IEnumerable<long> data)
        {
            if (!IsEnabled)
            {
                return; 
            }
            // ToList stores a snapshot, so later changes to the caller's collection do not alter
            // the history. A repeated Set for the same id overwrites the earlier entry.
            _commandHistory[commandId] = data.ToList();
        }

        public override IEnumerable<long> DataFor(long commandId)
        {
            // Returns the stored list itself rather than a copy.
            return !IsEnabled || !_commandHistory.ContainsKey(commandId) ? Enumerable.Empty<long>() : _commandHistory[commandId];
        }

        public override void CopyData(long fromCommandId, long toCommandId)
        {
            // Copying onto itself, a disabled cache and a missing source entry are all silent
            // no-ops; an existing target entry is left as it was.
            if (fromCommandId == toCommandId || !IsEnabled || !_commandHistory.ContainsKey(fromCommandId)) 
                return;
            
            // A fresh list is made so that the two entries never share storage.
            _commandHistory[toCommandId] = _commandHistory[fromCommandId].ToList();
        }

        public override void ReplaceWith(CommandHistory replacementCommandHistory)
        {
            if (!IsEnabled)
            {
                return; // caching is disabled so nothing to do
            }

            // Clearing first means the result holds only the replacement's entries.
            Clear();

            // The replacement must be a CommandHistoryImpl; any other CommandHistory type makes
            // this cast throw InvalidCastException.
            _commandHistory.AddRange(((CommandHistoryImpl) replacementCommandHistory)._commandHistory);
        }
    }
}
