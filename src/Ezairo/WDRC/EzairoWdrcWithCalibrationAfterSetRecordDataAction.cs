/*
 * Reads WDRC calibration data back from the device and stores it in the WdrcModule property group.
 * DoAction reads input knee-point levels, then input expander and knee-point compression ratios,
 * then bin gains. It reads the output-limiting level and ratio only when OutputLimitingEnabled is
 * set. Each reader works out how many 24-bit words hold its 8-bit values, fetches them through
 * ReadWords in 16-word blocks, and unpacks them in channel order with an unpacker from the shared
 * factory. The unpacker is consumed in sequence, so each loop's order must match the order in
 * which the values were packed.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.WDRC
{
    using TorreVik.Eulear.EulearApi.PropertyItems;
    using TorreVik.Eulear.Utilities;
    using System.Collections.Generic;
    using System.Linq;

    ///<summary>AfterSetRecordDataActionAction definition which is executed after calibrated values are read from hardware. Contains logic to
    /// re-create input calculations so that calibrated values are loaded into GUI.
    ///</summary>
    internal class EzairoWdrcWithCalibrationAfterSetRecordDataAction : EulearAction
    {
        /// <summary>
        /// ReadWords ORs a block index shifted left by 18 into these base commands. For example,
        /// block 1 of 0x800372 is sent as 0x840372.
        /// </summary>
        private const int ReadWdrcCalibrationInputKpLevelCommand = 0x800372;
        private const int ReadWdrcCalibrationInputKpErCrCommand = 0x801372;
        private const int ReadWdrcCalibrationBinGainsCommand = 0x802372;
        private const int ReadWdrcCalibrationOutputKpLevelCommand = 0x803372;
        private const int ReadWdrcCalibrationOutputKpErCrCommand = 0x804372;

        /// <summary>
        /// Supplies a new unpacker for each read, splitting 24-bit words into 8-bit fields.
        /// </summary>
        private readonly VariableBitValuePackerFactory bitPackerFactory;

        public EzairoWdrcWithCalibrationAfterSetRecordDataAction(
            int numFftBins, VariableBitValuePackerFactory bitPackerFactory)
        {
            // ReadAndSetBinGains reads this many 8-bit values and sets a BinGains child for each
            // one.
            this.NumFftBins = numFftBins;
            this.bitPackerFactory = bitPackerFactory;
        }

        public int NumFftBins { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var wdrcModule = eulearActionParams.PropertyToActOn[
                PropertyItemIds.WDRC.WdrcPropertyItemIds.WdrcModule];

            var connectionAgent = eulearActionParams.ConnectionAgent;

            // The channel and knee-point counts are read from the module itself, so they determine
            // how many words are read and how the values are unpacked. They must already match
            // what the device packed.
            ReadAndSetInputKneePointLevels(wdrcModule, connectionAgent);
            ReadAndSetInputKneePointErCr(wdrcModule, connectionAgent);
            ReadAndSetBinGains(wdrcModule, connectionAgent);

            // The flag is taken from the module as it stands and gates both output-limiting reads.
            // When it is false, those properties are left untouched.
            var outputLimitingEnabled = wdrcModule[
                PropertyItemIds.WDRC.WdrcPropertyItemIds.OutputLimitingEnabled].AsBool();

            if (outputLimitingEnabled)
            {
                ReadAndSetOutputKneePointLevels(wdrcModule, connectionAgent);
                ReadAndSetOutputKneePointErCr(wdrcModule, connectionAgent);
            }

            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.WDRC.WdrcAfterSetRecordDataActionIds.Action);
        }

        /// <inheritdoc/>
        public override IEnumerable<string> GetTags()
        {
            return new[]
            {
                StandardTags.AfterSetRecordDataAction
            };
        }

        /// <inheritdoc/>
        public override bool IsPublic()
        {
            return false;
        }

        /// <summary>
        /// Reads one unsigned 8-bit threshold per active knee point, channel by channel, and stores
        /// it without an offset. For example, 4 channels with 3 knee points give 12 values, which
        /// is (12+2)/3 = 4 words and one 16-word read.
        /// </summary>
        private void ReadAndSetInputKneePointLevels(PropertyItem wdrcModule, ConnectionAgent connectionAgent)
        {
            var numChannels = (int)wdrcModule[
                PropertyItemIds.WDRC.WdrcPropertyItemIds.NumberOfActiveChannels].GetDecimal();

            var numActiveKneePoints = (int)wdrcModule[
                PropertyItemIds.WDRC.WdrcPropertyItemIds.NumberOfActiveKneePointsPerChannel].GetDecimal();

            var num24BitWords = GetNum24BitWordsNeededToEncodeNumberOf8BitValues(
                numChannels * numActiveKneePoints);

            var values = ReadWords(ReadWdrcCalibrationInputKpLevelCommand, num24BitWords, connectionAgent);
            var channels = wdrcModule[PropertyItemIds.WDRC.WdrcPropertyItemIds.Channels];
            var unpacker = this.CreateUnpacker(values);
            for (var channelIndex = 0; channelIndex < numChannels; channelIndex++)
            {
                var channel = channels[channelIndex.ToString()];
                for (int kneePointIndex = 0; kneePointIndex < numActiveKneePoints; kneePointIndex++)
                {
                    var levelData8Bits = unpacker.RetrieveBitsAsValue(8);
                    channel[PropertyItemIds.WDRC.WdrcPropertyItemIds.KneePoints][kneePointIndex.ToString()][
                        PropertyItemIds.WDRC.WdrcPropertyItemIds.Threshold_dBSPL].SetDecimal(levelData8Bits);
                }
            }
        }

        /// <summary>
        /// Each channel contributes its expander ratio first and then one ratio per knee point,
        /// giving numChannels * (numActiveKneePoints + 1) values. For example, 4 channels with 3
        /// knee points give 16 values, which is 6 words. Each 8-bit code becomes a decimal ratio
        /// through WdrcCompressionRatioTable.
        /// </summary>
        private void ReadAndSetInputKneePointErCr(PropertyItem wdrcModule, ConnectionAgent connectionAgent)
        {
            var numChannels = (int)wdrcModule[
                PropertyItemIds.WDRC.WdrcPropertyItemIds.NumberOfActiveChannels].GetDecimal();
            var numActiveKneePoints = (int)wdrcModule[
                PropertyItemIds.WDRC.WdrcPropertyItemIds.NumberOfActiveKneePointsPerChannel].GetDecimal();
            var numsToRetrieve = numChannels * (numActiveKneePoints + 1);
            var num24BitWords = GetNum24BitWordsNeededToEncodeNumberOf8BitValues(numsToRetrieve);
            var values = ReadWords(ReadWdrcCalibrationInputKpErCrCommand, num24BitWords, connectionAgent);
            var channels = wdrcModule[PropertyItemIds.WDRC.WdrcPropertyItemIds.Channels];
            var unpacker = this.CreateUnpacker(values);
            for (var channelIndex = 0; channelIndex < numChannels; channelIndex++)
            {
                var channel = channels[channelIndex.ToString()];
                // This must be unpacked before the channel's knee-point ratios, because each
                // RetrieveBitsAsValue call advances the unpacker by 8 bits.
                var expCr = WdrcCompressionRatioTable.GetCompressionRatio(unpacker.RetrieveBitsAsValue(8));
                channel[PropertyItemIds.WDRC.WdrcPropertyItemIds.ExpanderCompressionRatio].SetDecimal(expCr);
                for (int kneePointIndex = 0; kneePointIndex < numActiveKneePoints; kneePointIndex++)
                {
                    var cr = WdrcCompressionRatioTable.GetCompressionRatio(unpacker.RetrieveBitsAsValue(8));
                    channel[PropertyItemIds.WDRC.WdrcPropertyItemIds.KneePoints][kneePointIndex.ToString()][
                        PropertyItemIds.WDRC.WdrcPropertyItemIds.CompressionRatio].SetDecimal(cr);
                }
            }
        }

        /// <summary>
        /// Bin gains are the only values here unpacked as signed 8-bit, so negative gains can be
        /// represented; the other readers use unsigned retrieval.
        /// </summary>
        private void ReadAndSetBinGains(PropertyItem wdrcModule, ConnectionAgent connectionAgent)
        {
            var numPacked24BitWords = GetNum24BitWordsNeededToEncodeNumberOf8BitValues(this.NumFftBins);
            var binGains = ReadWords(ReadWdrcCalibrationBinGainsCommand, numPacked24BitWords, connectionAgent);
            var binGainsItem = wdrcModule[PropertyItemIds.WDRC.WdrcPropertyItemIds.BinGains];
            var unpacker = this.CreateUnpacker(binGains);
            for (var binIndex = 0; binIndex < this.NumFftBins; binIndex++)
            {
                var binGain = unpacker.RetrieveBitsAsSignedValue(8);
                binGainsItem[binIndex.ToString()].SetDecimal(binGain);
            }
        }

        /// <summary>
        /// Reads one 8-bit level per active channel and stores the read code plus 30, so a code of
        /// 70 sets a threshold of 100. EzairoWdrcWithCalibrationCalculator subtracts the same 30
        /// before its base calculator sees the thresholds.
        /// </summary>
        private void ReadAndSetOutputKneePointLevels(PropertyItem wdrcModule, ConnectionAgent connectionAgent)
        {
            var numChannels = (int)wdrcModule[
                PropertyItemIds.WDRC.WdrcPropertyItemIds.NumberOfActiveChannels].GetDecimal();

            var numPacked24BitWords = GetNum24BitWordsNeededToEncodeNumberOf8BitValues(
                numChannels);

            var values = ReadWords(
                ReadWdrcCalibrationOutputKpLevelCommand, numPacked24BitWords, connectionAgent);

            var channels = wdrcModule[PropertyItemIds.WDRC.WdrcPropertyItemIds.Channels];
            var unpacker = this.CreateUnpacker(values);
            for (var channelIndex = 0; channelIndex < numChannels; channelIndex++)
            {
                var encodedValue = unpacker.RetrieveBitsAsValue(8);
                var levelData8Bits = encodedValue + 30;
                channels[channelIndex.ToString()]
                    [PropertyItemIds.WDRC.WdrcPropertyItemIds.OutputLimitingKneePoint]
                    [PropertyItemIds.WDRC.WdrcPropertyItemIds.Threshold_dBSPL]
                    .SetDecimal(levelData8Bits);
            }
        }

        /// <summary>
        /// Reads one compression-ratio code per active channel and converts it through the same
        /// table as the input ratios.
        /// </summary>
        private void ReadAndSetOutputKneePointErCr(PropertyItem wdrcModule, ConnectionAgent connectionAgent)
        {
            var numChannels = (int)wdrcModule[
                PropertyItemIds.WDRC.WdrcPropertyItemIds.NumberOfActiveChannels].GetDecimal();

            var numPacked24BitWords = GetNum24BitWordsNeededToEncodeNumberOf8BitValues(numChannels);
            var values = ReadWords(ReadWdrcCalibrationOutputKpErCrCommand, numPacked24BitWords, connectionAgent);
            var channels = wdrcModule[PropertyItemIds.WDRC.WdrcPropertyItemIds.Channels];
            var unpacker = this.CreateUnpacker(values);
            for (var channelIndex = 0; channelIndex < numChannels; channelIndex++)
            {
                var cr = WdrcCompressionRatioTable.GetCompressionRatio(unpacker.RetrieveBitsAsValue(8));
                channels[channelIndex.ToString()]
                    [PropertyItemIds.WDRC.WdrcPropertyItemIds.OutputLimitingKneePoint]
                    [PropertyItemIds.WDRC.WdrcPropertyItemIds.CompressionRatio]
                    .SetDecimal(cr);
            }
        }

        /// <summary>
        /// Three 8-bit values fit in one 24-bit word, so the count is rounded up: 7 values need
        /// (7+2)/3 = 3 words, and zero values need none.
        /// </summary>
        private static int GetNum24BitWordsNeededToEncodeNumberOf8BitValues(int num8BitValues)
        {
            return (num8BitValues + 2) / 3;
        }

        /// <summary>
        /// Each word read as a long is narrowed to int before it is unpacked as a 24-bit word.
        /// </summary>
        private IVariableBitValuesUnpacker CreateUnpacker(IEnumerable<long> readWords)
        {
            return this.bitPackerFactory.GetUnpacker(readWords.Select(l => (int)l), 24, true);
        }

        /// <summary>
        /// Reads whole 16-word blocks, addressing block i by shifting i into bit 18 and above of
        /// the command, then trims the result to numWords. For example, 20 words need (20+15)/16 =
        /// 2 reads returning 32 values, of which the first 20 are kept. A numWords of zero sends no
        /// reads.
        /// </summary>
        private static IEnumerable<long> ReadWords(int readCommand, int numWords, ConnectionAgent connectionAgent)
        {
            var numReadCommands = (numWords + 15) / 16;
            var valuesRead = new List<long>();
            for (int i = 0; i < numReadCommands; i++)
            {
                var commandToSend = readCommand | (i << 18);
                var readResult = connectionAgent.ReadData(commandToSend, 16);
                valuesRead.AddRange(readResult);
            }

            return valuesRead.Take(numWords);
        }
    }
}
