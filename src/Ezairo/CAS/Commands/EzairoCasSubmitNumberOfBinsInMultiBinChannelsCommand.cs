/*
 * Builds a fixed-length list of bin counts for the multi-bin channels, sent under a command id
 * derived from the base CAS command number. The channel layout is validated when the command is
 * built.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyInterpreters;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.CAS.Commands
{
	internal class EzairoCasSubmitNumberOfBinsInMultiBinChannelsCommand : EzairoCasSubmitCommand
	{
		private readonly int baseCasCommandNumber;

		private int SubmitNumberOfBinsInMultiBinChannelsCommandId
		{
			get
			{
				// The base number is shifted left by four, so base 2 gives 8413186 + 32.
				return 8413186 + (baseCasCommandNumber << 4);
			}
		}

		public EzairoCasSubmitNumberOfBinsInMultiBinChannelsCommand(int baseCasCommandNumber, int numberOfFftBins, IEnumerable<int> channelStartFftBins)
		{
			this.baseCasCommandNumber = baseCasCommandNumber;
			NumberOfFftBins = numberOfFftBins;
			ChannelsInterpreter = new ChannelStartBinsInterpreter(numberOfFftBins, channelStartFftBins);
			ChannelsInterpreter.ThrowIfInvalid();
		}

		private int NumberOfFftBins { get; set; }

		private ChannelStartBinsInterpreter ChannelsInterpreter { get; set; }

		public override int GetCommandId()
		{
			return SubmitNumberOfBinsInMultiBinChannelsCommandId;
		}

		public override IEnumerable<long> CreateDataToSubmit()
		{
			// Example with 8 FFT bins and counts [1, 1, 2, 4]: SkipWhile drops only the leading
			// run below two, leaving [2, 4], which is brought to 8 / 2 = 4 entries as [2, 4, 0,
			// 0].
			return ChannelsInterpreter.NumberOfBinsPerChannel

				// Remove 1-bin channels because they're implied by the NumberOfChannels and NumberOfMultiBinChannels.
				.SkipWhile(n => n < 2)
				.Select(n => (long)n)
				.PadOrTruncate(NumberOfFftBins / 2, 0L);
		}
	}
}
