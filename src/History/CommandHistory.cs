/*
 * Declares the contract for one command history with a fixed Id: it records data per command id,
 * answers whether given data was already sent, and can copy data between commands, clear itself or
 * be replaced wholesale.
 */
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi.History
{
    internal abstract class CommandHistory
    {
        public string Id { get; }

        protected CommandHistory(string id)
        {
            Id = id;
        }

        public abstract bool IsEnabled { get; set; }

        public abstract void Clear();

        public abstract bool IsAlreadySent(long commandId, IEnumerable<long> data);

        public abstract void Set(long commandId, IEnumerable<long> data);

        public override string ToString()
        {
            // Adding GetHashCode() lets two instances with the same Id be told apart.
            return $"{Id} (objectid={GetHashCode()})";
        }

        public abstract IEnumerable<long> DataFor(long commandId);

        public abstract void CopyData(long fromCommandId, long toCommandId);

        public abstract void ReplaceWith(CommandHistory replacementCommandHistory);
    }
}
