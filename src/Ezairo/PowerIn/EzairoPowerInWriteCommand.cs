/*
 * Turns the user-facing power-in settings into raw device words, and checks them first. Validate
 * should be called before GetSubmitSubCommands so that a non-positive time constant or a channel
 * with no bins is rejected. The config words carry the enabled flag and an integrator alpha
 * derived from the time constant, the FFT size and the sample rate. Per-channel bin counts are
 * sent only while the feature is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyInterpreters;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.PowerIn
{
    class EzairoPowerInWriteCommand
    {
        public EzairoPowerInWriteCommand(int numFftBins, decimal sampleRate, bool powerInEnabled, decimal leakyIntegratorTimeConstantms, int[] startBins)
        {
            NumFftBins = numFftBins;
            SampleRate = sampleRate;
            PowerInEnabled = powerInEnabled;
            LeakyIntegratorTimeConstantms = leakyIntegratorTimeConstantms;
            StartBins = startBins;
        }
        private int NumFftBins { get; set; }
        private decimal SampleRate { get; set; }
        private bool PowerInEnabled { get; set; }
        private decimal LeakyIntegratorTimeConstantms { get; set; }
        private int[] StartBins { get; set; }

        public void Validate()
        {
            // A non-positive time constant has no usable alpha: zero makes the exponent infinite,
            // and a negative value pushes the percentage below 0.
            if (this.LeakyIntegratorTimeConstantms <= 0)
            {
                throw new InvalidOperationException("PowerInModule LeakyIntegratorTimeConstantms must be greater than 0");
            }

            var channelStartBins = new ChannelStartBinsInterpreter(NumFftBins, StartBins);
            // The check rejects any channel whose bin count, as the interpreter reports it, is
            // zero or less.
            if (channelStartBins.NumberOfBinsPerChannel.Any(x=>x<=0))
            {
                throw new InvalidOperationException("Invalid PowerInModule StartBins. StartBins must begin at 0, and be increasing for each successive channel (channel bin widths must be at least 1)");
            }
        }

        public IEnumerable<PowerInWriteSubCommand> GetSubmitSubCommands()
        {
            var list = new List<PowerInWriteSubCommand>
            {
                new PowerInWriteSubCommand(EzairoPowerInConstants.WriteConfigCommand, EzairoPowerInConstants.ReadConfigCommand, GetConfigWords()),
            };

            if (this.PowerInEnabled)
            {
                list.Add(new PowerInWriteSubCommand(EzairoPowerInConstants.WriteChannelNumBinsCommand, EzairoPowerInConstants.ReadChannelNumBinsCommand, GetChannelNumBinWords()));
            }

            return list;
        }

        private IEnumerable<long> GetConfigWords()
        {
            var timeConstantInSeconds = (double)(LeakyIntegratorTimeConstantms / 1000);
            var leakyCoefficient = (double)((decimal)NumFftBins / SampleRate);
            var alpha = leakyCoefficient;
            // alpha = 1 - exp(-T / tc), where T = NumFftBins / SampleRate seconds. Example: 128
            // bins at 16000 Hz with 100 ms give 1 - exp(-0.08) ≈ 0.0769, which scales by 8388607
            // to about 644948.
            var percentage = (1 - Math.Exp(-alpha / timeConstantInSeconds));
            // Clipping to 1..8388606 keeps the ratio decoded on the read side strictly between 0
            // and 1. Very long time constants therefore floor at 1, and very short ones cap at
            // 8388606.
            var leakyIntegratorAlphaTimes24Bits = (int)CommonMath.ClipToLimits((decimal)CommonMath.StandardRound(percentage * 8388607d), 1m, 8388606m);

            // Word order matches DecodeConfigWords: the enabled flag first, then alpha.
            return new[] { this.PowerInEnabled ? 1L : 0L, leakyIntegratorAlphaTimes24Bits };
        }

        private IEnumerable<long> GetChannelNumBinWords()
        {
            var channelStartBins = new ChannelStartBinsInterpreter(NumFftBins, StartBins);

            // The counts come from the same interpreter Validate checked, so they are positive
            // once Validate has passed; the read side rebuilds the start bins by summing them.
            return channelStartBins.NumberOfBinsPerChannel.Select(x => (long)x);
        }

        public class PowerInWriteSubCommand
        {
            public PowerInWriteSubCommand(int commandId, int correspondingReadCommandId, IEnumerable<long> data)
            {
                CommandId = commandId;
                CorrespondingReadCommandId = correspondingReadCommandId;
                Data = data;
            }

            public int CommandId { get; private set; }
            public int CorrespondingReadCommandId { get; private set; }
            public IEnumerable<long> Data { get; private set; }
        }
    }
}
