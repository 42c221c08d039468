/*
 * Splits a spectrum of FFT bins into consecutive channels, where each channel is described only by
 * its start bin and the FFT bin count closes the last channel. The constructor copies the start
 * bins and derives per-channel widths once. The single- and multi-bin counts are read from those
 * widths, so later changes to the source sequence are not seen. ThrowIfInvalid checks the ordering
 * rules that the counts rely on. The BinsToChannels methods check the input length, cut the bin
 * values into the same channel ranges and reduce each range to one value.
 */
using System;
using TorreVik.Eulear.Utilities;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyInterpreters
{
    internal class ChannelStartBinsInterpreter
    {
        public ChannelStartBinsInterpreter(int numberOfFftBins, IEnumerable<int> startBins)
        {
            NumberOfFftBins = numberOfFftBins;
            StartBins = startBins.ToList();
            //Must call (create) NumberOfBinsPerChannel before counting the single and multi-bin channels
            NumberOfBinsPerChannel = CreateNumberOfBinsPerChannel().ToList();
            NumberOfSingleBinChannels = GetNumberOfSingleBinChannels();
            NumberOfMultiBinChannels = GetNumberOfMultiBinChannels();
        }

        private int NumberOfFftBins { get; set; }

        public IEnumerable<int> NumberOfBinsPerChannel { get; private set; }
         
        public int NumberOfChannels
        {
            get
            {
                return StartBins.Count;
            }
        }
        
        public int NumberOfMultiBinChannels { get; private set; }

        public int NumberOfSingleBinChannels { get; private set; }

        private IList<int> StartBins { get; set; }

        #region Create Channel Start Bins

        private IEnumerable<int> CreateNumberOfBinsPerChannel()
        {
            // Width is the gap to the next channel's start. A duplicate or descending start bin
            // gives a zero or negative width, which ThrowIfInvalid rejects.
            return SelectConsecutiveStartBinPairs((int startBin, int nextChannelStartBin) => nextChannelStartBin - startBin);
        }

        private IEnumerable<T> SelectConsecutiveStartBinPairs<T>(Func<int, int, T> op)
        {
            // NumberOfFftBins is handed to the extension together with the start bins; GetEndBins
            // uses the same value to close the last channel.
            return StartBins.SelectConsecutivePairs(NumberOfFftBins, op);
        }

        #endregion
                
        private int GetNumberOfSingleBinChannels() 
        {
            // Assumes that no single bin channel can follow a multi-bin channel
            return NumberOfBinsPerChannel.TakeWhile(x => x < 2).Count();
        }

        private int GetNumberOfMultiBinChannels() 
        {
            // Assumes that no single bin channel can follow a multi-bin channel
            return NumberOfBinsPerChannel.SkipWhile(x => x < 2).Count();
        }

        public void ThrowIfInvalid()
        {
            // An empty start-bin list makes this index throw ArgumentOutOfRangeException before
            // any of the messages below are reached.
            if (StartBins[0] != 0) 
            {
                throw new InvalidOperationException("Invalid channel start bins: " + StartBins.ToCommaString() + ".  Start bin for first channel must always be 0.");
            }
            // A width below 1 means two channels share a start bin or are out of order. For
            // example, start bins 0, 3, 3 give a zero width.
            if (NumberOfBinsPerChannel.Any(x => x < 1))
            {
                throw new InvalidOperationException("Invalid channel start bins: " + StartBins.ToCommaString());
            }
            // Once a width of 2 or more appears, any later width under 2 fails; this is the order
            // the single- and multi-bin counts depend on.
            if (NumberOfBinsPerChannel.SkipWhile(x => x < 2).Any(x => x < 2))
            {
                throw new InvalidOperationException("Invalid channel start bins, a single-bin channel occurs after a multi-bin channel: " + StartBins.ToCommaString());
            }
        }

        #region Map fft bin data to enr channels

        public IEnumerable<decimal> BinsToChannelsByAverage(IEnumerable<decimal> valuesInFftBins)
        {
            return BinsToChannelsBy(valuesInFftBins, (IEnumerable<decimal> xs) => xs.Average(), "BinsToChannelsByAverage: ");
        }

        public IEnumerable<decimal> BinsToChannelsByAverageAdrocomDelphiRounded(IEnumerable<decimal> valuesInFftBins)
        {
            // Each bin value is rounded to 0 decimal places by CommonMath.StandardRound before
            // grouping; the channel averages themselves are not rounded.
            return BinsToChannelsBy(valuesInFftBins.Select((decimal d) => CommonMath.StandardRound(d, 0)),
                                                            (IEnumerable<decimal> xs) => xs.Average(), "BinsToChannelsByAverageAdrocomDelphiRounded: ");
        }

        public IEnumerable<decimal> BinsToChannelsByDecibelPower(IEnumerable<decimal> valuesInFftBins)
        {
            return BinsToChannelsBy(valuesInFftBins, CommonMath.DecibelPowerSum, "BinsToChannelsByDecibelPower: ");
        }

        private IEnumerable<TOut> BinsToChannelsBy<TIn, TOut>(IEnumerable<TIn> valuesInFftBins, Func<IEnumerable<TIn>, TOut> aggregationFunc, string errorMsgPrefix)
        {
            // An input that already is a list is reused as is; otherwise it is copied once, so the
            // count check and the grouping do not enumerate the source twice.
            var valuesInFftBinsList = valuesInFftBins as IList<TIn> ?? valuesInFftBins.ToList();
            ThrowIfIncorrectNumberOfValuesInBins(valuesInFftBinsList, errorMsgPrefix);
            // ToList makes grouping and aggregation run now, so errors such as Average on an empty
            // channel surface here rather than when the caller enumerates.
            return GroupBinValuesIntoChannels(valuesInFftBinsList).Select(aggregationFunc).ToList();
        }

        private void ThrowIfIncorrectNumberOfValuesInBins<T>(ICollection<T> valuesInFftBinsList, string msgPrefix) 
        {
            if (valuesInFftBinsList.Count != NumberOfFftBins)
            {
                throw new InvalidOperationException(msgPrefix + "There should be the same number of values as FftBins. Expected: " + NumberOfFftBins.ToString() + " got: " + valuesInFftBinsList.Count.ToString());
            }
        }
        
        private IEnumerable<IEnumerable<T>> GroupBinValuesIntoChannels<T>(IEnumerable<T> valuesInFftBins)
        {
            // Each channel takes the values from its start bin for its width; start 2 with next
            // start 4 selects indices 2 and 3.
            return SelectConsecutiveStartBinPairs((int startBin, int nextChannelStartBin) => valuesInFftBins.Skip(startBin).Take(nextChannelStartBin - startBin));
        }
        #endregion
        
        public IEnumerable<int> GetEndBins() 
        {
            // Each end bin is one before the next channel's start, and the last ends at
            // NumberOfFftBins - 1; start bins 0, 1, 2, 4 with 8 bins give 0, 1, 3, 7. The result
            // is lazy and reads the stored list when enumerated.
            return StartBins.Skip(1).Select(nextChannelBin => nextChannelBin - 1).Concat(SequenceExtensions.Yield(NumberOfFftBins - 1));
        }
    }
}
