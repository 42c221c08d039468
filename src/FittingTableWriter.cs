/*
 * Base for fitting-table writers. It keeps the device's block limit so subclasses can refuse to
 * write a table needing more blocks than that limit.
 */
using System;
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi
{
    internal abstract class FittingTableWriter
    {
        protected FittingTableWriter(int maxFittingTableBlocks)
        {
            MaxFittingTableBlocks = maxFittingTableBlocks;
        }

        protected int MaxFittingTableBlocks { get; private set; }

        public abstract void WriteFittingTable(IEnumerable<FittingTableItem> fittingTableItems, EulearActionParams eulearActionParams);

        protected void ThrowIfExceedsMaxBlockCount(int blockCount)
        {
            // A count equal to the maximum is allowed; only a larger count throws, with a message
            // naming both numbers.
            if (blockCount > MaxFittingTableBlocks)
            {
                throw new InvalidOperationException(string.Format("Cannot write FittingTable. Block count of '{0}' exceeds maximum of '{1}'",
                    blockCount, MaxFittingTableBlocks));
            }
        }
    }
}
