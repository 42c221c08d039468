/*
 * Serializes a program's WDRC module into a compact bit-packed fitting table record and reads such
 * a record back into the module. GetFittingTableItem writes the general settings first: a constant
 * 1 bit, the output limiting flag, the active knee point count, the bin count and the bin gains.
 * It then writes, for each active channel, the start bin, expander, input knee points and output
 * limiting knee point. SetFromFittingTable reads the same fields in the same order into the
 * module. Several field widths come from the program's channel 0 knee points and from FftBins, so
 * the encoding and decoding sides must see the same layout. Adding, removing or reordering a field
 * on one side shifts every later field on the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;
using static TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WDRC.WdrcPropertyItemIds;
using static TorreVik.Eulear.Utilities.CommonMath;

namespace TorreVik.Eulear.EulearApi.Ezairo.WDRC
{
    /// <summary>
    /// Apart from the constructor-set FftBins and packer factory, no state is kept between calls,
    /// so each encode or decode starts from a fresh packer or unpacker.
    /// </summary>
    internal class EzairoWdrcRecordDataAction : RecordDataAction
    {
        /// <summary>
        /// Written into the produced item and used to find the matching item when decoding, so both
        /// directions depend on this single value.
        /// </summary>
        private const int EzairoWdrcRecordId = 0x12;

        /// <summary>
        /// Table lookups are stored as 7-bit indices, so only indices 0..127 fit in these fields.
        /// </summary>
        private const int NumBitsForTimeConstantIndex = 7;
        private const int NumBitsForCompressionRatioIndex = 7;
        private const int NumBitsForThreshold = 7;

        /// <summary>
        /// The active knee point count is stored minus this value and decoding adds it back, e.g. 3
        /// active knee points are stored as 2.
        /// </summary>
        private const int MinNumActiveKneePoints = 1;
        /// <summary>
        /// Output limiting thresholds are stored as an offset from this value, so 7 bits cover
        /// 30..157; a threshold of 95 is stored as 65.
        /// </summary>
        private const int MinOutputLimitingKneePointThreshold = 30;
        /// <summary>
        /// Bin gains are stored with this value subtracted, so -27 is stored as 0, 0 as 27, and 7
        /// bits reach up to a gain of 100.
        /// </summary>
        private const int MinBinGain = -27;

        private const int NumBitsForBinGain = 7;

        /// <summary>
        /// Two bits hold 0..3, which matches the limit of three active knee points checked in
        /// GetFittingTableItem.
        /// </summary>
        private const int NumBitsForInputKneePointCount = 2;

        /// <summary>
        /// Supplies the packer for encoding and the unpacker for decoding; both are requested with
        /// the same flag and the same 24 argument.
        /// </summary>
        private readonly VariableBitValuePackerFactory bitPackerFactory;

        public EzairoWdrcRecordDataAction(FftBins fftBins, VariableBitValuePackerFactory bitPackerFactory)
        {
            FftBins = fftBins;
            this.bitPackerFactory = bitPackerFactory;
        }

        /// <summary>
        /// Used for the bin count field and to size bin index fields; it is only set in the
        /// constructor.
        /// </summary>
        public FftBins FftBins { get; private set; }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.WDRC.WdrcRecordDataActionIds.Action);
        }

        /// <summary>
        /// Creates one packer, writes the general settings and then the active channels into it,
        /// and packs the result; the order of these two calls is the order in which the decoder
        /// reads.
        /// </summary>
        public override FittingTableItem GetFittingTableItem(PropertyItem program)
        {
            PropertyItem wdrcModule = program[PropertyItemIds.WDRC.WdrcPropertyItemIds.WdrcModule];

            // More than three active knee points are rejected before anything is written, because
            // the per-parameter knee point count field is only two bits wide.
            if ((int)wdrcModule[PropertyItemIds.WDRC.WdrcPropertyItemIds.NumberOfActiveKneePointsPerChannel].GetDecimal() > 3)
            {
                throw new InvalidOperationException("Current WDRC RecordData format does not support more than 3 Active KneePoints");
            }

            IVariableBitValuesPacker bitPacker = bitPackerFactory.GetPacker(true);

            EncodeGeneralModuleSettings(bitPacker, wdrcModule);
            EncodeActiveChannels(bitPacker, wdrcModule);

            return new FittingTableItem(EzairoWdrcRecordId, bitPacker.GetPackedData(24));
        }

        /// <summary>
        /// Only the first record with the WDRC id is used if several match, and a missing record
        /// throws before the program is changed.
        /// </summary>
        public override void SetFromFittingTable(IEnumerable<FittingTableItem> fittingTableItems, PropertyItem program)
        {
            FittingTableItem ezairoCommonRecord = fittingTableItems.FirstOrDefault((FittingTableItem x) => x.RecordId == EzairoWdrcRecordId);

            if (ezairoCommonRecord == null)
            {
                throw new InvalidOperationException("Cannot set WDRC RecordData from FittingTable. FittingTable does not contain entry for WDRC RecordData");
            }

            PropertyItem wdrcModule = program[PropertyItemIds.WDRC.WdrcPropertyItemIds.WdrcModule];
            IVariableBitValuesUnpacker bitUnpacker = bitPackerFactory.GetUnpacker(ezairoCommonRecord.RecordData, 24, true);

            // General settings must be decoded first, because they store the active knee point
            // count that DecodeActiveChannels reads back from the module to know how many knee
            // points each channel holds.
            DecodeGeneralModuleSettings(bitUnpacker, wdrcModule);
            DecodeActiveChannels(bitUnpacker, wdrcModule);
        }

        private void EncodeGeneralModuleSettings(IVariableBitValuesPacker bitPacker, PropertyItem wdrcModule)
        {
            // A constant 1 bit leads the record; the decoder reads and discards it.
            bitPacker.AddValue(1, 1);
            bitPacker.AddValue(wdrcModule[OutputLimitingEnabled].AsBool() ? 1 : 0, 1);

            int activeNumberOfKps = GetActiveNumberOfKneePoints(wdrcModule);
            // The width of this field depends on how many knee points channel 0 defines, so the
            // decoder computes the same width only if its program has the same knee point layout.
            int numBitsForNumActiveKps = CalcNumBitsRequiredToRepresentNumActiveKneePoints(GetMaxNumberOfKneePoints(wdrcModule));
            bitPacker.AddValue(activeNumberOfKps - MinNumActiveKneePoints, numBitsForNumActiveKps);

            // The count comes from FftBins, while the loop below writes one gain per item in the
            // BinGains group. The decoder reads exactly the count written here, so the two must
            // agree or every later field is misaligned.
            int numBins = FftBins.NumberOfBins;
            int numBitsForNumBins = CalcNumBitsRequiredToRepresentBinIndexOrBinCount();
            bitPacker.AddValue(numBins, numBitsForNumBins);

            PropertyGroup binGains = (PropertyGroup)wdrcModule[PropertyItemIds.WDRC.WdrcPropertyItemIds.BinGains];

            // Gains are truncated toward zero before the offset is applied, so -3.5 becomes -3 and
            // is stored as 24.
            int[] individualBinGains = binGains.Select(p => (int)p.GetDecimal()).ToArray();

            foreach (int binGain in individualBinGains)
            {
                bitPacker.AddValue(binGain - MinBinGain, NumBitsForBinGain);
            }
        }

        /// <summary>
        /// Channels are looked up by their index as a string key, starting at "0", and are written
        /// in index order.
        /// </summary>
        private void EncodeActiveChannels(IVariableBitValuesPacker bitPacker, PropertyItem wdrcModule)
        {
            int numBitsForStartBin = CalcNumBitsRequiredToRepresentBinIndexOrBinCount();
            // The channel count shares the start bin width, which is never below 6 bits.
            int numBitsForChannelCount = numBitsForStartBin;

            int numActiveChannels = (int)wdrcModule[NumberOfActiveChannels].GetDecimal();
            bitPacker.AddValue(numActiveChannels, numBitsForChannelCount);

            int numActiveKneePoints = GetActiveNumberOfKneePoints(wdrcModule);

            for (int channelNum = 0; channelNum < numActiveChannels; channelNum++)
            {
                PropertyItem channel = wdrcModule[Channels][channelNum.ToString()];

                bitPacker.AddValue((int)channel[StartBin].GetDecimal(), numBitsForStartBin);

                EncodeExpanderForChannel(bitPacker, channel);

                EncodeActiveInputKneePointsForChannel(bitPacker, channel, numActiveKneePoints);

                EncodeOutputLimitingKneePointForChannel(bitPacker, channel);
            }
        }

        /// <summary>
        /// Decoding converts these indices back through the same tables in attack, release, ratio
        /// order, so these three writes must keep this order.
        /// </summary>
        private void EncodeExpanderForChannel(IVariableBitValuesPacker bitPacker, PropertyItem channel)
        {
            bitPacker.AddValue(WdrcTimeConstantTable.GetTableIndex(channel[ExpanderAttack_ms].GetDecimal()), NumBitsForTimeConstantIndex);
            bitPacker.AddValue(WdrcTimeConstantTable.GetTableIndex(channel[ExpanderRelease_ms].GetDecimal()), NumBitsForTimeConstantIndex);
            bitPacker.AddValue(WdrcCompressionRatioTable.GetTableIndex(channel[ExpanderCompressionRatio].GetDecimal()), NumBitsForCompressionRatioIndex);
        }

        /// <summary>
        /// Gathers the first numActiveKps knee points by string index before anything is written.
        /// With two knee points the output is: count, T0, T1, count, A0, A1, count, R0, R1, count,
        /// C0, C1.
        /// </summary>
        private void EncodeActiveInputKneePointsForChannel(IVariableBitValuesPacker bitPacker, PropertyItem channel, int numActiveKps)
        {
            // Note that we encode all active knee points together (as opposed to 1st knee point params, followed by
            // 2nd knee point params, followed by 3rd knee point params).
            // We encode each param for all active KneePoints first, then move on to the next param.

            List<int> thresholds = new List<int>();
            List<decimal> attacks = new List<decimal>();
            List<decimal> releases = new List<decimal>();
            List<decimal> compRatios = new List<decimal>();

            for (int kps = 0; kps < numActiveKps; kps++)
            {
                PropertyItem kp = channel[KneePoints][kps.ToString()];

                thresholds.Add((int)kp[Threshold_dBSPL].GetDecimal());
                attacks.Add(kp[Attack_ms].GetDecimal());
                releases.Add(kp[Release_ms].GetDecimal());
                compRatios.Add(kp[CompressionRatio].GetDecimal());
            }

            // Input thresholds are truncated to int and written without any offset, unlike the
            // output limiting threshold.
            bitPacker.AddValue(numActiveKps, NumBitsForInputKneePointCount);
            foreach (int t in thresholds)
            {
                bitPacker.AddValue(t, NumBitsForThreshold);
            }
            
            bitPacker.AddValue(numActiveKps, NumBitsForInputKneePointCount);
            foreach (decimal a in attacks)
            {
                bitPacker.AddValue(WdrcTimeConstantTable.GetTableIndex(a), NumBitsForTimeConstantIndex);
            }
            
            bitPacker.AddValue(numActiveKps, NumBitsForInputKneePointCount);
            foreach (decimal r in releases)
            {
                bitPacker.AddValue(WdrcTimeConstantTable.GetTableIndex(r), NumBitsForTimeConstantIndex);
            }

            bitPacker.AddValue(numActiveKps, NumBitsForInputKneePointCount);
            foreach (decimal cr in compRatios)
            {
                bitPacker.AddValue(WdrcCompressionRatioTable.GetTableIndex(cr), NumBitsForCompressionRatioIndex);
            }
        }

        /// <summary>
        /// Writes the threshold as an offset from the minimum, then the attack, release and ratio
        /// indices, in the order DecodeOutputLimitingKneePointForChannel reads them.
        /// </summary>
        private void EncodeOutputLimitingKneePointForChannel(IVariableBitValuesPacker bitPacker, PropertyItem channel)
        {
            PropertyItem outputLimitingKp = channel[OutputLimitingKneePoint];

            int threshold = (int)outputLimitingKp[Threshold_dBSPL].GetDecimal();

            bitPacker.AddValue(threshold - MinOutputLimitingKneePointThreshold, NumBitsForThreshold);
            bitPacker.AddValue(WdrcTimeConstantTable.GetTableIndex(outputLimitingKp[Attack_ms].GetDecimal()), NumBitsForTimeConstantIndex);
            bitPacker.AddValue(WdrcTimeConstantTable.GetTableIndex(outputLimitingKp[Release_ms].GetDecimal()), NumBitsForTimeConstantIndex);
            bitPacker.AddValue(WdrcCompressionRatioTable.GetTableIndex(outputLimitingKp[CompressionRatio].GetDecimal()), NumBitsForCompressionRatioIndex);
        }

        /// <summary>
        /// Reads the fields in the encoder's order and writes nothing to the module until all
        /// general fields have been read.
        /// </summary>
        private void DecodeGeneralModuleSettings(IVariableBitValuesUnpacker bitUnpacker, PropertyItem wdrcModule)
        {
            // Discards the leading constant bit.
            bitUnpacker.RetrieveBitsAsValue(1);
            bool outputLimitingEnabled = bitUnpacker.RetrieveBitsAsValue(1) != 0;

            int numBitsForNumActiveKps = CalcNumBitsRequiredToRepresentNumActiveKneePoints(GetMaxNumberOfKneePoints(wdrcModule));
            // The width comes from the target program's channel 0 knee points; a stored 2 becomes
            // 3 active knee points.
            int activeNumberOfKps = bitUnpacker.RetrieveBitsAsValue(numBitsForNumActiveKps) + MinNumActiveKneePoints;

            int numBitsForNumBins = CalcNumBitsRequiredToRepresentBinIndexOrBinCount();
            int numBins = bitUnpacker.RetrieveBitsAsValue(numBitsForNumBins);

            // Gains are collected first and then written into BinGains items keyed "0", "1", and
            // so on, up to the decoded bin count minus one.
            var individualBinGains = new List<int>();

            for (int binNum = 0; binNum < numBins; binNum++)
            {
                individualBinGains.Add(bitUnpacker.RetrieveBitsAsValue(NumBitsForBinGain) + MinBinGain);
            }

            wdrcModule[OutputLimitingEnabled].SetBool(outputLimitingEnabled);
            wdrcModule[NumberOfActiveKneePointsPerChannel].SetDecimal(activeNumberOfKps);

            var binGains = (PropertyGroup)wdrcModule[BinGains];
            for (int i = 0; i < individualBinGains.Count; i++)
            {
                binGains[i.ToString()].SetDecimal(individualBinGains[i]);
            }
        }

        /// <summary>
        /// Stores the decoded channel count, then fills the existing channel items keyed by index
        /// string, in index order.
        /// </summary>
        private void DecodeActiveChannels(IVariableBitValuesUnpacker bitUnpacker, PropertyItem wdrcModule)
        {
            // This value is read from the module, not the stream; DecodeGeneralModuleSettings has
            // already stored the decoded value there.
            int numActiveKneePoints = GetActiveNumberOfKneePoints(wdrcModule);

            int numBitsForStartBin = CalcNumBitsRequiredToRepresentBinIndexOrBinCount();
            int numBitsForChannelCount = numBitsForStartBin;

            int numActiveChannels = bitUnpacker.RetrieveBitsAsValue(numBitsForChannelCount);
            wdrcModule[NumberOfActiveChannels].SetDecimal(numActiveChannels);

            for (int channelNum = 0; channelNum < numActiveChannels; channelNum++)
            {
                PropertyItem channel = wdrcModule[Channels][channelNum.ToString()];

                int startBin = bitUnpacker.RetrieveBitsAsValue(numBitsForStartBin);
                channel[StartBin].SetDecimal(startBin);

                DecodeExpanderForChannel(bitUnpacker, channel);

                DecodeActiveInputKneePointsForChannel(bitUnpacker, channel, numActiveKneePoints);

                DecodeOutputLimitingKneePointForChannel(bitUnpacker, channel);
            }
        }

        /// <summary>
        /// Reads the three expander indices in the order EncodeExpanderForChannel wrote them and
        /// converts them back through the same tables.
        /// </summary>
        private void DecodeExpanderForChannel(IVariableBitValuesUnpacker bitUnpacker, PropertyItem channel)
        {
            decimal exp_Attack_ms = WdrcTimeConstantTable.GetTimeConstant(bitUnpacker.RetrieveBitsAsValue(NumBitsForTimeConstantIndex));
            decimal exp_Release_ms = WdrcTimeConstantTable.GetTimeConstant(bitUnpacker.RetrieveBitsAsValue(NumBitsForTimeConstantIndex));
            decimal exp_CompressionRatio = WdrcCompressionRatioTable.GetCompressionRatio(bitUnpacker.RetrieveBitsAsValue(NumBitsForCompressionRatioIndex));

            channel[ExpanderAttack_ms].SetDecimal(exp_Attack_ms);
            channel[ExpanderRelease_ms].SetDecimal(exp_Release_ms);
            channel[ExpanderCompressionRatio].SetDecimal(exp_CompressionRatio);
        }

        /// <summary>
        /// Each of the four groups begins with a two-bit count that is read and discarded; the loop
        /// lengths come from numActiveKps, which was decoded with the general settings.
        /// </summary>
        private void DecodeActiveInputKneePointsForChannel(IVariableBitValuesUnpacker bitUnpacker, PropertyItem channel, int numActiveKps)
        {
            // Note that all active knee points are encoded together (as opposed to 1st knee point params, followed by
            // 2nd knee point params, followed by 3rd knee point params).
            // Each param is encoded for all active KneePoints first, then the next param follows.

            var thresholds = new List<int>();
            var attacks = new List<decimal>();
            var releases = new List<decimal>();
            var compRatios = new List<decimal>();

            // Unpack first set of active KneePoints, which are thresholds
            bitUnpacker.RetrieveBitsAsValue(NumBitsForInputKneePointCount);
            for (int counter = 0; counter < numActiveKps; counter++)
            {
                thresholds.Add(bitUnpacker.RetrieveBitsAsValue(NumBitsForThreshold));
            }

            // Unpack second set of active KneePoints, which are attack times
            bitUnpacker.RetrieveBitsAsValue(NumBitsForInputKneePointCount);
            for (int counter = 0; counter < numActiveKps; counter++)
            {
                attacks.Add(WdrcTimeConstantTable.GetTimeConstant(bitUnpacker.RetrieveBitsAsValue(NumBitsForTimeConstantIndex)));
            }

            // Unpack third set of active KneePoints, which are release times
            bitUnpacker.RetrieveBitsAsValue(NumBitsForInputKneePointCount);
            for (int counter = 0; counter < numActiveKps; counter++)
            {
                releases.Add(WdrcTimeConstantTable.GetTimeConstant(bitUnpacker.RetrieveBitsAsValue(NumBitsForTimeConstantIndex)));
            }

            // Unpack fourth set of active KneePoints, which are compression ratios
            bitUnpacker.RetrieveBitsAsValue(NumBitsForInputKneePointCount);
            for (int counter = 0; counter < numActiveKps; counter++)
            {
                compRatios.Add(WdrcCompressionRatioTable.GetCompressionRatio(bitUnpacker.RetrieveBitsAsValue(NumBitsForCompressionRatioIndex)));
            }

            // Values are applied only after all four groups have been read, so each knee point's
            // threshold, attack, release and ratio are set together; thresholds are stored exactly
            // as read.
            for (int kps = 0; kps < numActiveKps; kps++)
            {
                PropertyItem kp = channel[KneePoints][kps.ToString()];

                kp[Threshold_dBSPL].SetDecimal(thresholds[kps]);
                kp[Attack_ms].SetDecimal(attacks[kps]);
                kp[Release_ms].SetDecimal(releases[kps]);
                kp[CompressionRatio].SetDecimal(compRatios[kps]);
            }
        }

        /// <summary>
        /// Reverses EncodeOutputLimitingKneePointForChannel by adding the minimum back to the
        /// threshold, so a stored 65 gives 95.
        /// </summary>
        private void DecodeOutputLimitingKneePointForChannel(IVariableBitValuesUnpacker bitUnpacker, PropertyItem channel)
        {
            int threshold = bitUnpacker.RetrieveBitsAsValue(NumBitsForThreshold) + MinOutputLimitingKneePointThreshold;
            decimal outputLimitAttack_ms = WdrcTimeConstantTable.GetTimeConstant(bitUnpacker.RetrieveBitsAsValue(NumBitsForTimeConstantIndex));
            decimal outputLimitRelease_ms = WdrcTimeConstantTable.GetTimeConstant(bitUnpacker.RetrieveBitsAsValue(NumBitsForTimeConstantIndex));
            decimal outputLimitCompressionRatio = WdrcCompressionRatioTable.GetCompressionRatio(bitUnpacker.RetrieveBitsAsValue(NumBitsForCompressionRatioIndex));

            PropertyItem outputLimitingKp = channel[OutputLimitingKneePoint];

            outputLimitingKp[Threshold_dBSPL].SetDecimal(threshold);
            outputLimitingKp[Attack_ms].SetDecimal(outputLimitAttack_ms);
            outputLimitingKp[Release_ms].SetDecimal(outputLimitRelease_ms);
            outputLimitingKp[CompressionRatio].SetDecimal(outputLimitCompressionRatio);
        }

        /// <summary>
        /// Only channel 0 is inspected; its knee point item count sets the width of the active knee
        /// point count field for both directions.
        /// </summary>
        private static int GetMaxNumberOfKneePoints(PropertyItem wdrcModule)
        {
            return ((PropertyGroup)wdrcModule[Channels]["0"][KneePoints]).Count();
        }

        private static int GetActiveNumberOfKneePoints(PropertyItem wdrcModule)
        {
            return (int)wdrcModule[NumberOfActiveKneePointsPerChannel].GetDecimal();
        }

        /// <summary>
        /// Covers the range from the minimum of one up to the maximum knee point count; encoder and
        /// decoder call this with the same input to get matching widths.
        /// </summary>
        private static int CalcNumBitsRequiredToRepresentNumActiveKneePoints(int maxNumKneePoints)
        {
            return CalcNumBitsRequiredToRepresentRange(MinNumActiveKneePoints, maxNumKneePoints);
        }

        /// <summary>
        /// Gives the width for bin counts, bin indices and the channel count, based on the range 0
        /// to FftBins.NumberOfBins but never less than 6 bits.
        /// </summary>
        private int CalcNumBitsRequiredToRepresentBinIndexOrBinCount()
        {
            return Math.Max(CalcNumBitsRequiredToRepresentRange(0, FftBins.NumberOfBins), 6);
        }
    }
}
