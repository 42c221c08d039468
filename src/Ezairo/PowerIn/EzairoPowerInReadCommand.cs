/*
 * Holds the command ids and decoding rules for reading power-in settings. The read action first
 * asks for the config sub-command and decodes its words. Only after that may it request the
 * channel bin-count sub-command and turn those words into start bins. NumFftBins and SampleRate
 * serve only to convert the stored alpha back into a time constant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.PowerIn
{
    class EzairoPowerInReadCommand
    {
        public EzairoPowerInReadCommand(int numFftBins, decimal sampleRate)
        {
            NumFftBins = numFftBins;
            SampleRate = sampleRate;
        }
        private int NumFftBins { get; set; }
        private decimal SampleRate { get; set; }

        public PowerInReadSubCommand GetReadConfigCommand()
        {
            return new PowerInReadSubCommand(EzairoPowerInConstants.ReadConfigCommand, EzairoPowerInConstants.WriteConfigCommand, 2);
        }

        public PowerInReadSubCommand GetReadChannelNumBinsCommand()
        {
            return new PowerInReadSubCommand(EzairoPowerInConstants.ReadChannelNumBinsCommand, EzairoPowerInConstants.WriteChannelNumBinsCommand, EzairoPowerInConstants.NumChannels);
        }

        public ConfigSettings DecodeConfigWords(IEnumerable<long> words)
        {
            var wordsArray = words.ToArray();

            // Any nonzero first word counts as enabled.
            var powerInEnabled = wordsArray[0] != 0;

            // Clipping to 1..8388606 keeps alpha/8388607 strictly between 0 and 1, so the
            // logarithm below is finite and negative and the time constant comes out positive.
            var leakyIntegratorAlpha = CommonMath.ClipToLimits((decimal)wordsArray[1], 1m, 8388606m);

            var leakyCoefficient = (double)((decimal)NumFftBins / SampleRate);
            var timeConstant = (double)(leakyIntegratorAlpha / 8388607m);
            // This inverts the write command's formula: tc = -T / ln(1 - alpha). Example: 128 bins
            // at 16000 Hz give T = 0.008 s, and a stored value of about 644948 gives alpha 0.0769.
            // Then ln(0.9231) ≈ -0.08, which gives 0.1 s, or 100 ms.
            var timeConstantMs = CommonMath.StandardRound(-leakyCoefficient / Math.Log(1 - timeConstant) * 1000);

            return new ConfigSettings(powerInEnabled, timeConstantMs);
        }

        public ChannelNumBinSettings DecodeChannelNumBinWords(IEnumerable<long> words)
        {
            var numBinsPerChannel = words.Select(x => (int)x).ToArray();

            // Channel 0 starts at bin 0, and each later channel starts where the previous one
            // ends. For example, counts [3, 5, 8] give [0, 3, 8], and the last count is never
            // used. Empty input still yields [0].
            var startBins = new List<int> { 0 };

            for (int i = 0; i < numBinsPerChannel.Length - 1; i++)
            {
                var binsStartAfterBinsOfChannel = startBins[i] + numBinsPerChannel[i];
                startBins.Add(binsStartAfterBinsOfChannel);
            }

            return new ChannelNumBinSettings(startBins.ToArray());
        }

        public class PowerInReadSubCommand
        {
            public PowerInReadSubCommand(int commandId, int correspondingWriteCommandId, int numWordsToRead)
            {
                CommandId = commandId;
                CorrespondingWriteCommandId = correspondingWriteCommandId;
                NumWordsToRead = numWordsToRead;
            }

            public int CommandId { get; private set; }
            public int CorrespondingWriteCommandId { get; private set; }
            public int NumWordsToRead { get; private set; }
        }

        public class ConfigSettings
        {
            public ConfigSettings(bool powerInEnabled, int leakyIntegratorTimeConstantms)
            {
                PowerInEnabled = powerInEnabled;
                LeakyIntegratorTimeConstantms = leakyIntegratorTimeConstantms;
            }

            public bool PowerInEnabled { get; private set; }
            public int LeakyIntegratorTimeConstantms { get; private set; }
        }

        public class ChannelNumBinSettings
        {
            public ChannelNumBinSettings(int[] startBins)
            {
                StartBins = startBins;
            }

            public int[] StartBins { get; private set; }
        }
    }
}
