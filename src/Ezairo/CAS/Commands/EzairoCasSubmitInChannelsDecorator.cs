/*
 * Wraps another unrounded command that produces one word per FFT bin and reports the same command
 * id, but averages those per-bin words into channels defined by the given start bins. The channel
 * layout is validated in the constructor, so a bad layout throws before any words are made.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyInterpreters;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.CAS.Commands
{
	internal class EzairoCasSubmitInChannelsDecorator : EzairoCasSubmitUnroundedCommand
	{
		public EzairoCasSubmitInChannelsDecorator(EzairoCasSubmitUnroundedCommand commandSubmittingInFftBins, int numberOfFftBins, IEnumerable<int> channelStartFftBins)
		{
			CommandSubmittingInFftBins = commandSubmittingInFftBins;
			ChannelStartBinsInterpreter = new ChannelStartBinsInterpreter(numberOfFftBins, channelStartFftBins);
			ChannelStartBinsInterpreter.ThrowIfInvalid();
		}

		private ChannelStartBinsInterpreter ChannelStartBinsInterpreter { get; set; }

		private EzairoCasSubmitUnroundedCommand CommandSubmittingInFftBins { get; set; }

		public override int GetCommandId()
		{
			return CommandSubmittingInFftBins.GetCommandId();
		}

		public override IEnumerable<decimal> CreateUnroundedDspWords()
		{
			return ChannelStartBinsInterpreter.BinsToChannelsByAverage(CommandSubmittingInFftBins.CreateUnroundedDspWords());
		}
	}
}
