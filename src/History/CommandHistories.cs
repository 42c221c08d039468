/*
 * Holds a fixed set of command histories keyed by Id, built once at construction from a list of
 * ids and a factory, then looked up by id or cleared together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.History
{
    internal class CommandHistories
    {
        private readonly ConcreteKeyedCollection<string, CommandHistory> histories;

        public CommandHistories()
            : this(new string[0])
        {
        }

        public CommandHistories(IEnumerable<string> historyIds)
            : this(historyIds, id => new CommandHistoryImpl(id))
        {
        }

        /// <summary>
        /// The factory is applied to each id, and each result is keyed by its own Id property, not
        /// by the id that was passed in.
        /// </summary>
        internal CommandHistories(IEnumerable<string> historyIds, Func<string, CommandHistory> commandHistoryCreator)
        {
            histories = new ConcreteKeyedCollection<string, CommandHistory>(historyIds.Select(commandHistoryCreator), h => h.Id);
        }

        internal CommandHistory this[string id]
        {
            get
            {
                // An unknown id fails with an ArgumentException that names that id.
                if (!histories.Contains(id))
                    throw new ArgumentException("CommandHistory " + id + " not found.");
                return histories[id];
            }
        }

        public void ClearAllHistory()
        {
            foreach (var history in histories)
            {
                history.Clear();
            }
        }
    }
}
