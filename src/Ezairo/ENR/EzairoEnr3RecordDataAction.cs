/*
 * Converts a program's ENR module settings to and from record 28 of the fitting table, packing
 * each field into a fixed bit width. GetFittingTableItem writes a record with null data when the
 * module is disabled. SetFromFittingTable treats the presence of the record as the enabled flag.
 * Packing and unpacking must visit the fields in the same order and widths: three global smoothing
 * factors, the active channel count, eight fields per channel, then the non-adaptive smoothing
 * factor. The start-bin width depends on the FFT bin count given to the constructor, so both
 * directions must use the same count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.ENR
{
    class EzairoEnr3RecordDataAction : RecordDataAction
    {
        /// <summary>
        /// This is the record id under which the ENR data is both written and looked up.
        /// </summary>
        private const int EzairoEnr3RecordId = 28;
        /// <summary>
        /// The packer and the unpacker both come from this factory and use 24-bit words with the
        /// same true flag, so data packed here unpacks in the same layout.
        /// </summary>
        private readonly VariableBitValuePackerFactory bitPackerFactory;

        public EzairoEnr3RecordDataAction(int numFftBins, VariableBitValuePackerFactory bitPackerFactory)
        {
            // The FFT bin count is used only to choose the bit width of each channel's start-bin
            // field.
            NumFftBins = numFftBins;
            this.bitPackerFactory = bitPackerFactory;
        }

        public int NumFftBins { get; private set; }
        
        public override PropertyGroup CreateActionDefinition()
        {
            // The record-data action declares no input properties.
            return new PropertyGroup(PropertyItemIds.ENR.EnrRecordDataActionIds.Action);
        }

        public override FittingTableItem GetFittingTableItem(PropertyItem program)
        {
            PropertyItem enrModule = program[PropertyItemIds.ENR.EnrPropertyItemIds.EnrModule];
            
            // When the module is disabled, the record is still produced but with null data, and no
            // settings are read or packed.
            if (!enrModule[PropertyItemIds.ENR.EnrPropertyItemIds.Enabled].AsBool())
                return new FittingTableItem(EzairoEnr3RecordId, null);

            IEnumerable<int> recordData = GetRecordData(enrModule);
            return new FittingTableItem(EzairoEnr3RecordId, recordData);
        }

        public override void SetFromFittingTable(IEnumerable<FittingTableItem> fittingTableItems, PropertyItem program)
        {
            PropertyItem enrModule = program[PropertyItemIds.ENR.EnrPropertyItemIds.EnrModule];
            // If several items carry record id 28, only the first one is used. If none does, the
            // result is null.
            FittingTableItem enrUnityItem = fittingTableItems.FirstOrDefault(x => x.RecordId == EzairoEnr3RecordId);

            bool recordPresent = enrUnityItem != null;
            if (recordPresent)
            {
                // The module is unpacked only when the record exists. Otherwise its current values
                // stay as they are and only the Enabled flag changes.
                SetFromRecordData(enrUnityItem.RecordData, enrModule);
            }

            // The Enabled flag is set after unpacking, to true exactly when the record was found.
            enrModule[PropertyItemIds.ENR.EnrPropertyItemIds.Enabled].SetBool(recordPresent);
        }

        IEnumerable<int> GetRecordData(PropertyItem enrModule)
        {
            IVariableBitValuesPacker packer = bitPackerFactory.GetPacker(true);

            int noiseFallSmoothing_Millis = (int)enrModule[PropertyItemIds.ENR.EnrPropertyItemIds.NoiseFallingSmoothingFactor].GetDecimal();
            int noiseHoldSmoothing_Millis = (int)enrModule[PropertyItemIds.ENR.EnrPropertyItemIds.NoiseHoldSmoothingFactor].GetDecimal();
            int noiseNormSmoothing_Millis = (int)enrModule[PropertyItemIds.ENR.EnrPropertyItemIds.NoiseNormalSmoothingFactor].GetDecimal();
            // Each smoothing factor is stored minus one in 4 bits, so the values 1 to 16 map to 0
            // to 15. For example, a factor of 8 is stored as 7.
            packer.AddValue(noiseFallSmoothing_Millis - 1, 4);
            packer.AddValue(noiseHoldSmoothing_Millis - 1, 4);
            packer.AddValue(noiseNormSmoothing_Millis - 1, 4);

            int numChannels = (int)enrModule[PropertyItemIds.ENR.EnrPropertyItemIds.NumberOfActiveChannels].GetDecimal();
            // The channel count is stored minus one in 6 bits, which covers 1 to 64 channels.
            packer.AddValue(numChannels - 1, 6);

            PropertyItem channelsProperty = enrModule[PropertyItemIds.ENR.EnrPropertyItemIds.Channels];
            int channelStartBin_NumBits = GetNumBitsUsedToStoreChannelStartBin();
            for (int i = 0; i < numChannels; ++i)
            {
                // Channels are keyed by their index as a string ("0", "1", and so on), and only
                // the first numChannels of them are packed.
                PropertyItem channelProperty = channelsProperty[i.ToString()];
                int channelStartBin = (int)channelProperty[PropertyItemIds.ENR.EnrPropertyItemIds.StartBin].GetDecimal();
                int channelMaxAtten = (int)channelProperty[PropertyItemIds.ENR.EnrPropertyItemIds.MaxAttenuation_dB].GetDecimal();
                int channelSnrThresh = (int)channelProperty[PropertyItemIds.ENR.EnrPropertyItemIds.SnrThreshold_dB].GetDecimal();
                int channelNoiseThresh = (int)channelProperty[PropertyItemIds.ENR.EnrPropertyItemIds.NoiseThreshold_dBSPL].GetDecimal();
                int channelUpperNoiseThresh = (int)channelProperty[PropertyItemIds.ENR.EnrPropertyItemIds.UpperNoiseThreshold_dBSPL].GetDecimal();
                decimal channelExpansionRatio = channelProperty[PropertyItemIds.ENR.EnrPropertyItemIds.ExpansionTransitionRatio].GetDecimal();
                decimal channelNoiseReductionRatio = channelProperty[PropertyItemIds.ENR.EnrPropertyItemIds.NoiseReductionRatio_dB_Per_dBSPL].GetDecimal();
                int channelSpeechSmoothing = (int)channelProperty[PropertyItemIds.ENR.EnrPropertyItemIds.SpeechAdaptiveSmoothingFactor].GetDecimal();

                packer.AddValue(channelStartBin, channelStartBin_NumBits);
                packer.AddValue(channelMaxAtten, 5);
                packer.AddValue(channelSnrThresh, 5);
                // The noise threshold is stored as its value minus 10 in 6 bits, giving a range of
                // 10 to 73. The upper threshold is stored minus 40, giving 40 to 103.
                packer.AddValue(channelNoiseThresh - 10, 6);
                packer.AddValue(channelUpperNoiseThresh - 40, 6);
                // The expansion ratio is scaled by 100 and rounded into 7 bits, so 0.35 is stored
                // as 35 and the range is 0 to 1.27. The noise reduction ratio is scaled by 10 into
                // 4 bits, so 0.5 is stored as 5 and the range is 0 to 1.5.
                packer.AddValue((int)CommonMath.StandardRound(channelExpansionRatio * 100, 0), 7);
                packer.AddValue((int)CommonMath.StandardRound(channelNoiseReductionRatio * 10, 0), 4);
                packer.AddValue(channelSpeechSmoothing - 1, 4);
            }

            int nonAdaptiveSmoothing_Millis = (int)enrModule[PropertyItemIds.ENR.EnrPropertyItemIds.SpeechNonAdaptiveSmoothingFactor].GetDecimal();
            packer.AddValue(nonAdaptiveSmoothing_Millis - 1, 4);

            // The bit stream is split into 24-bit words, which is the same width SetFromRecordData
            // unpacks with.
            return packer.GetPackedData(24);
        }

        void SetFromRecordData(IEnumerable<int> recordData, PropertyItem enrModule)
        {
            // The word width and flag must match GetRecordData, or every field after the first
            // would be misread.
            IVariableBitValuesUnpacker unpacker = bitPackerFactory.GetUnpacker(recordData, 24, true);

            PropertyItem noiseFallingSmoothingItem = enrModule[PropertyItemIds.ENR.EnrPropertyItemIds.NoiseFallingSmoothingFactor];
            PropertyItem noiseHoldSmoothingItem = enrModule[PropertyItemIds.ENR.EnrPropertyItemIds.NoiseHoldSmoothingFactor];
            PropertyItem noiseNormalSmoothingItem = enrModule[PropertyItemIds.ENR.EnrPropertyItemIds.NoiseNormalSmoothingFactor];
            // Adding one undoes the minus-one offset applied when packing.
            noiseFallingSmoothingItem.SetDecimal(unpacker.RetrieveBitsAsValue(4) + 1);
            noiseHoldSmoothingItem.SetDecimal(unpacker.RetrieveBitsAsValue(4) + 1);
            noiseNormalSmoothingItem.SetDecimal(unpacker.RetrieveBitsAsValue(4) + 1);

            PropertyItem numActiveChannelsItem = enrModule[PropertyItemIds.ENR.EnrPropertyItemIds.NumberOfActiveChannels];
            // The count is read first because it decides how many channel blocks follow in the
            // stream.
            int numActiveChannels = unpacker.RetrieveBitsAsValue(6) + 1;
            numActiveChannelsItem.SetDecimal(numActiveChannels);

            PropertyItem channelsItem = enrModule[PropertyItemIds.ENR.EnrPropertyItemIds.Channels];
            int channelStartBin_NumBits = GetNumBitsUsedToStoreChannelStartBin();
            // Channels beyond the unpacked count are not touched and keep their earlier values.
            for (int i = 0; i < numActiveChannels; ++i)
            {
                PropertyItem channelItem = channelsItem[i.ToString()];
                PropertyItem startBinItem = channelItem[PropertyItemIds.ENR.EnrPropertyItemIds.StartBin];
                PropertyItem maxAttenItem = channelItem[PropertyItemIds.ENR.EnrPropertyItemIds.MaxAttenuation_dB];
                PropertyItem snrThreshItem = channelItem[PropertyItemIds.ENR.EnrPropertyItemIds.SnrThreshold_dB];
                PropertyItem noiseThreshItem = channelItem[PropertyItemIds.ENR.EnrPropertyItemIds.NoiseThreshold_dBSPL];
                PropertyItem upperNoiseThreshItem = channelItem[PropertyItemIds.ENR.EnrPropertyItemIds.UpperNoiseThreshold_dBSPL];
                PropertyItem exptRatioItem = channelItem[PropertyItemIds.ENR.EnrPropertyItemIds.ExpansionTransitionRatio];
                PropertyItem noiseReductionRatioItem = channelItem[PropertyItemIds.ENR.EnrPropertyItemIds.NoiseReductionRatio_dB_Per_dBSPL];
                PropertyItem speechSmoothingItem = channelItem[PropertyItemIds.ENR.EnrPropertyItemIds.SpeechAdaptiveSmoothingFactor];
                
                startBinItem.SetDecimal(unpacker.RetrieveBitsAsValue(channelStartBin_NumBits));
                maxAttenItem.SetDecimal(unpacker.RetrieveBitsAsValue(5));
                snrThreshItem.SetDecimal(unpacker.RetrieveBitsAsValue(5));
                noiseThreshItem.SetDecimal(unpacker.RetrieveBitsAsValue(6) + 10);
                upperNoiseThreshItem.SetDecimal(unpacker.RetrieveBitsAsValue(6) + 40);
                // Dividing by decimal literals keeps the values exact, so a stored 35 becomes
                // exactly 0.35 and a stored 5 becomes exactly 0.5.
                exptRatioItem.SetDecimal(unpacker.RetrieveBitsAsValue(7) / 100m);
                noiseReductionRatioItem.SetDecimal(unpacker.RetrieveBitsAsValue(4) / 10m);
                speechSmoothingItem.SetDecimal(unpacker.RetrieveBitsAsValue(4) + 1);
            }

            // Nonadaptive smoothing factor. 
            PropertyItem nonAdaptiveSmoothingFactorItem = enrModule[PropertyItemIds.ENR.EnrPropertyItemIds.SpeechNonAdaptiveSmoothingFactor];
            // This is the last field in the stream, matching the final value that GetRecordData
            // packs.
            nonAdaptiveSmoothingFactorItem.SetDecimal(unpacker.RetrieveBitsAsValue(4) + 1);
        }

        /// <summary>
        /// The start-bin field is 7 bits when there are 128 or more FFT bins, which covers start
        /// bins 0 to 127. Otherwise it is 6 bits, which covers 0 to 63.
        /// </summary>
        int GetNumBitsUsedToStoreChannelStartBin()
        {
            // Magic thresholds. 
            if (NumFftBins >= 128)
                return 7;
            return 6;
        }
    }
}
