/*
 * Validates the ISS threshold and sends the ISS settings to the device in a single command, 0xff,
 * logged to the ProgramRAM history. The payload is two values packed by Word20BitToBytes: an
 * enabled flag of 1 or 0, and a threshold word. The threshold word stays 0 when ISS is disabled.
 * When ISS is enabled, the word comes from the dB SPL threshold corrected by calibration averaged
 * over the 500–5500 Hz bins, then scaled to fixed point.
 */
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;
using TorreVik.Eulear.Utilities.WordRepacker;
using System;
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi.Wolverine.ISS
{
    internal class WolverineIssSubmitAction : EulearAction
    {
        private const int IssSubmitCommand = 0xff;
        public WolverineIssSubmitAction(FftBins fftBins)
        {
            FftBins = fftBins;
        }

        public FftBins FftBins { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // The threshold is checked even when ISS is disabled. An out-of-range value therefore
            // blocks the submit before anything is sent.
            ValidateIssProperties(eulearActionParams);

            bool enabled = eulearActionParams.PropertyToActOn[PropertyItemIds.ISS.IssPropertyItemIds.IssModule][PropertyItemIds.ISS.IssPropertyItemIds.Enabled].AsBool();
            long issThresholdWord = 0;
            if (enabled)
            {
                issThresholdWord = CalculateThresholdWord(eulearActionParams);
            }

            List<long> issData =new List<long> { (enabled ? 1L : 0L), issThresholdWord };

            IEnumerable<long> issFixedPointWordsLittleEndian = Word20BitToBytes.Pack(issData);
            eulearActionParams.ConnectionAgent.SendData(IssSubmitCommand, issFixedPointWordsLittleEndian, eulearActionParams.CommandHistories[CommandHistoryIds.ProgramRAM]);

            return EulearAction.EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.ISS.IssSubmitActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.ProgramModuleSubmitAction };
        }

        public override bool IsPublic()
        {
            return false;
        }

        private long CalculateThresholdWord(EulearActionParams eulearActionParams)
        {
            decimal issThreshold_dB_SPL = eulearActionParams.PropertyToActOn[PropertyItemIds.ISS.IssPropertyItemIds.IssModule][PropertyItemIds.ISS.IssPropertyItemIds.Threshold_dBSPL].GetDecimal();
            PropertyGroup calibrationGroup = eulearActionParams.GetCalibrationPropertyGroup();
            IEnumerable<decimal> gainAdjusts = eulearActionParams.GetGainAdjusts();
            CalibrationInterpreterScheme1 calibrationInterpreter = new CalibrationInterpreterScheme1(calibrationGroup, gainAdjusts, FftBins);

            // The band is inclusive at both ends. For example, if 500 Hz maps to bin 1 and 5500 Hz
            // to bin 11, eleven bins are averaged starting at bin 1.
            int fftBinFor500Hz = FftBins.GetBinForFrequency(500.0m);
            int fftBinFor5500Hz = FftBins.GetBinForFrequency(5500.0m);
            int numberOfBins = fftBinFor5500Hz - fftBinFor500Hz + 1;

            decimal outputCal_dB = calibrationInterpreter.GetAverageOutputCalForFftBins(fftBinFor500Hz, numberOfBins);
            decimal gainCalAndGainAdjust_dB = calibrationInterpreter.GetAverageGainCalAndGainAdjustForFftBins(fftBinFor500Hz, numberOfBins);

            // Converts dB SPL to dB full scale. For example, a 70 dB SPL threshold with 10 dB
            // output calibration and 20 dB combined gain calibration and gain adjust gives 60 dB
            // FS.
            decimal issThreshold_dB_FS = issThreshold_dB_SPL + outputCal_dB - gainCalAndGainAdjust_dB;
            decimal channelCompensation_dB = (decimal)WolverineCommonMethods.GetChannelCompensation(FftBins.NumberOfBins);
            // Continuing the example with zero channel compensation, 60 / 3.01 gives about
            // 19.9336.
            decimal issAttackThreshold_Linear = (issThreshold_dB_FS / 3.01m) - channelCompensation_dB;

            // Scaling by 4096 gives 81647.84, which rounds to 81648. The result is clipped to the
            // signed 20-bit range -524288 to 524287 so it fits one packed 20-bit word.
            return (long)CommonMath.ClipToLimits(CommonMath.StandardRound(issAttackThreshold_Linear * 4096m), -524288m, 524287m);
        }

        private void ValidateIssProperties(EulearActionParams eulearActionParams)
        {
            decimal issThreshold_dB_SPL = eulearActionParams.PropertyToActOn[PropertyItemIds.ISS.IssPropertyItemIds.IssModule][PropertyItemIds.ISS.IssPropertyItemIds.Threshold_dBSPL].GetDecimal();
            // Both bounds are inclusive, so 50 and 110 dB SPL are accepted.
            if (issThreshold_dB_SPL < 50m || issThreshold_dB_SPL > 110m)
            {
                throw new ArgumentException(string.Format("{0} {1} must be between {2} and {3}", PropertyItemIds.ISS.IssPropertyItemIds.IssModule, PropertyItemIds.ISS.IssPropertyItemIds.Threshold_dBSPL, 50m, 110m));
            }
        }
    }
}
