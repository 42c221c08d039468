/*
 * Base for fitting-table readers. It keeps the device's block limit so subclasses can reject a
 * table larger than that limit before using it.
 */
using System;
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi
{
	internal abstract class FittingTableReader
	{
		protected FittingTableReader(int maxFittingTableBlocks)
		{
			MaxFittingTableBlocks = maxFittingTableBlocks;
		}

		protected int MaxFittingTableBlocks { get; private set; }

		public abstract IEnumerable<FittingTableItem> ReadFittingTable(EulearActionParams eulearActionParams);

		protected void ThrowIfExceedsMaxBlockCount(int blockCount)
		{
			// A count equal to the maximum passes; only larger counts throw.
			if (blockCount > MaxFittingTableBlocks)
			{
				throw new InvalidOperationException(string.Format("Invalid FittingTable data. Block count of '{0}' exceeds maximum of '{1}'",
					blockCount, MaxFittingTableBlocks));
			}
		}
	}
}
