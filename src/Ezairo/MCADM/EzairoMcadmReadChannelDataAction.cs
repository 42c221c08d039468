/*
 * Reads the time domain filter bank channel values from the connected device and returns them as
 * one numeric collection of polar pattern weightings. The constructor fixes how many channels are
 * read. DoAction reads that many raw words from a fixed register address, then scales and rounds
 * each one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TorreVik.Eulear.Utilities;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi.Ezairo.MCADM
{
	/// <summary>
	/// Holds the EulearAction responsible for reading time domain filter
	/// bank channel data used in MCADM. 
	/// </summary>
	internal class EzairoMcadmReadChannelDataAction : EulearAction
	{
        /// <summary>
        /// Equals 2^-23, so a raw value of 4194304 becomes 0.5 and 8388608 becomes 1.0.
        /// </summary>
        private static readonly Decimal WeightingMultiplier = 0.00000011920928955078125m;

        private const Int64 TimeDomainFilterBankRegisterAddress = 0x812822;

        private readonly Int32 timeDomainFilterBankChannelCount;

		public EzairoMcadmReadChannelDataAction(Int32 timeDomainFilterBankChannelCount)
		{
			// A count of zero or less is rejected here, so DoAction always asks for at least one
			// value.
			if (timeDomainFilterBankChannelCount <= 0)
				throw new ArgumentOutOfRangeException("Zero or fewer channels specified for the MCADM read-channel-data action");

			this.timeDomainFilterBankChannelCount = timeDomainFilterBankChannelCount;
		}

		public override PropertyGroup CreateActionDefinition()
		{
			return new PropertyGroup(PropertyItemIds.MCADM.McadmReadChannelDataActionIds.Action);
		}

		public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
		{
			var channelData = eulearActionParams.ConnectionAgent.ReadData(TimeDomainFilterBankRegisterAddress, timeDomainFilterBankChannelCount);

            var toReturn = new NumericCollectionPropertyItem(PropertyItemIds.MCADM.McadmReadChannelDataActionIds.Out.PolarPatternWeighting);

		    // Take limits the output to the requested count even if ReadData returns more values;
		    // if it returns fewer, the collection is simply shorter.
		    foreach (long channel in channelData.Take(timeDomainFilterBankChannelCount))
            {
                // Scales by 2^-23 and rounds to 6 decimal places, so a raw 1000000 gives 0.119209.
                toReturn.Values.Add(CommonMath.StandardRound(channel * WeightingMultiplier, 6));
            }

            return new PropertyItem[]
            {
                toReturn
            };
		}

		public override IEnumerable<string> GetTags()
		{
			return StandardTags.EmptyTags;
		}

        public override Boolean IsPublic()
        {
            return true;
        }
	}
}
