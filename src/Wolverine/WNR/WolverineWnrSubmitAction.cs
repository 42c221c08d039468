/*
 * Writes the WNR settings to the device. DoAction reads calibration, gain adjusts and the WNR
 * module properties, picks a preset from the suppression strength, FFT bin count and sample rate,
 * and builds a calibration-aware calculator. Config words are always sent; kneepoints and
 * single-mic thresholds are sent only when WNR is enabled. Every write packs 20-bit words into
 * bytes and sends them with the program-RAM command history.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WNR;
using TorreVik.Eulear.Utilities;
using WordRepacker = TorreVik.Eulear.Utilities.WordRepacker;

namespace TorreVik.Eulear.EulearApi.Wolverine.WNR
{
    internal class WolverineWnrSubmitAction : EulearAction
    {
        private const int WriteConfigCommand = 287;
        private const int WriteKneepointsBaseCommand = 1311;
        /// <summary>
        /// The same 12 serves as the batch size passed to Batch and as the bit position of the
        /// block index in the kneepoint command.
        /// </summary>
        private const int WriteKneepointsCommandBlockStartingBitIndex = 12;
        private const int WriteSingleMicDetectionThresholdsCommand = 2335;

        public WolverineWnrSubmitAction(FftBins fftBins)
        {
            FftBins = fftBins;
        }

        public FftBins FftBins { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            ValidateWnrProperties(eulearActionParams);

            var calibration = eulearActionParams.GetCalibrationPropertyGroup();
            var gainAdjusts = eulearActionParams.GetGainAdjusts();

            var wnrModule = (PropertyGroup)eulearActionParams.PropertyToActOn[WnrPropertyItemIds.WnrModule];
            var wnrPreset = GetWnrPreset(wnrModule);
            var enabled = wnrModule[WnrPropertyItemIds.Enabled].AsBool();
            var dualMicModeEnabled = wnrModule[WnrPropertyItemIds.DualMicModeEnabled].AsBool();
            // 75 is passed as the dual-mic detection threshold and 200 as the suppression time
            // constant in ms; the remaining settings come from the preset.
            var wnrCalculator = new WolverineWnrCalculator(FftBins, calibration, gainAdjusts, enabled, dualMicModeEnabled, 75,
                                                           200, wnrPreset.NumLowFrequencySuppressionBins,
                                                           wnrPreset.LowFrequencyCompressionRatio, wnrPreset.HighFrequencyCompressionRatio,
                                                           wnrPreset.SingleMicDetectionThresholds, wnrPreset.KneePoints);

            // Config is sent even when disabled, so the device receives enabled word 0 while the
            // kneepoint and threshold tables are left unwritten.
            SubmitWnrConfig(wnrCalculator, eulearActionParams);
            if (enabled)
            {
                SubmitWnrKneepoints(wnrCalculator, eulearActionParams);
                SubmitWnrSingleMicThresholds(wnrCalculator, eulearActionParams);
            }

            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(WnrSubmitActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.ProgramModuleSubmitAction };
        }

        public override bool IsPublic()
        {
            // Not exposed publicly; it is reached through its program-module submit tag.
            return false;
        }

        private void ValidateWnrProperties(EulearActionParams eulearActionParams)
        {
        }

        private WnrPreset GetWnrPreset(PropertyItem wnrModule)
        {
            var strengthChoice = (WnrSuppressionStrengthChoice)wnrModule[WnrPropertyItemIds.SuppressionStrength].AsChoice().Value;
            var nfft = FftBins.NumberOfBins;
            var fSample = FftBins.SampleRateHz;
            return WnrPresets.GetPresetFor(strengthChoice, nfft, fSample);
        }

        private void SubmitWnrConfig(WolverineWnrCalculator wnrCalculator, EulearActionParams eulearActionParams)
        {
            // The order of the words here is the order in which they are packed and sent.
            var words = new[]
            {
                wnrCalculator.GetEnabledWord(), wnrCalculator.GetDualMicDetectionThresholdWord(), wnrCalculator.GetMicMatchWord(),
                wnrCalculator.GetNumLowFrequencySuppressionBinsWord(), wnrCalculator.GetSuppressionTimeConstantWord(), 
                wnrCalculator.GetLowFrequencyCompressionRatioWord(), wnrCalculator.GetHighFrequencyCompressionRatioWord()
            };
            SubmitWordsUsingProgramRam(WriteConfigCommand, words, eulearActionParams);
        }

        private void SubmitWnrKneepoints(WolverineWnrCalculator wnrCalculator, EulearActionParams eulearActionParams)
        {
            var batchedKneepoints = wnrCalculator.GetSuppressionKneepointWords().Batch(WriteKneepointsCommandBlockStartingBitIndex);
            var blockIndex = 0;
            foreach (var kneepointChunk in batchedKneepoints)
            {
                // Example: block 0 gives command 1311 and block 1 gives 1311 | 4096 = 5407, so
                // each chunk targets its own block.
                var command = WriteKneepointsBaseCommand | (blockIndex << WriteKneepointsCommandBlockStartingBitIndex);
                SubmitWordsUsingProgramRam(command, kneepointChunk, eulearActionParams);
                blockIndex++;
            }
        }

        private void SubmitWnrSingleMicThresholds(WolverineWnrCalculator wnrCalculator, EulearActionParams eulearActionParams)
        {
            var words = wnrCalculator.GetSingleMicThresholdWords();
            SubmitWordsUsingProgramRam(WriteSingleMicDetectionThresholdsCommand, words, eulearActionParams);
        }

        private void SubmitWordsUsingProgramRam(int commandId, IEnumerable<long> words, EulearActionParams eulearActionParams)
        {
            var connectionAgent = eulearActionParams.ConnectionAgent;
            // The program-RAM history is looked up by id on every write and passed along with the
            // data to SendData.
            var programRam = eulearActionParams.CommandHistories[CommandHistoryIds.ProgramRAM];
            var wnrConfigData = WordRepacker.Word20BitToBytes.Pack(words);
            connectionAgent.SendData(commandId, wnrConfigData, programRam);
        }
    }
}
