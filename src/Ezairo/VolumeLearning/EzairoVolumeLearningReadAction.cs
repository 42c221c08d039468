/*
 * Reads the device's volume-learning state and stores it into the logging module's properties. It
 * reads five 16-word blocks from fixed addresses, 4096 apart. The enabled flag comes from the
 * first word of the first block. For each program, the matching words become a learned volume in
 * dB, minimum and maximum percentages, and a time constant in minutes. These conversions undo
 * those in EzairoVolumeLearningWriteAction. The action's only effect is these property writes; it
 * returns an empty result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;
using StandardPropertyItemIds = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework.StandardPropertyItemIds;
using VolumeLearningPropertyItemIds = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VolumeLearning.VolumeLearningPropertyItemIds;
using VolumeLearningReadActionIds = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VolumeLearning.VolumeLearningReadActionIds;

namespace TorreVik.Eulear.EulearApi.Ezairo.VolumeLearning
{
    internal class EzairoVolumeLearningReadAction : EulearAction
    {
        /// <summary>
        /// 4194304 is 2^22, and a word of this size stands for a fraction of 1: 100 percent, or an
        /// alpha of 1. It must match the write action's constant for values to round-trip.
        /// </summary>
        private const int ScalingFactor = 4194304;

        public EzairoVolumeLearningReadAction(int numPrograms, int loggingPeriodMinutes)
        {
            NumPrograms = numPrograms;
            LoggingPeriodMinutes = loggingPeriodMinutes;
        }

        public int NumPrograms { get; private set; }
        public int LoggingPeriodMinutes { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            ConnectionAgent connectionAgent = eulearActionParams.ConnectionAgent;

            // The loop below indexes each block by program number, so it expects NumPrograms to be
            // at most the 16 words read.
            IEnumerable<long> enabledReadData = connectionAgent.ReadData(8520674, 16);
            List<long> alphasReadData = connectionAgent.ReadData(8524770, 16).ToList();
            List<long> minVolumePercentReadData = connectionAgent.ReadData(8528866, 16).ToList();
            List<long> maxVolumePercentReadData = connectionAgent.ReadData(8532962, 16).ToList();
            List<long> learnedVolumeReadData = connectionAgent.ReadData(8537058, 16).ToList();

            PropertyItem volumeLearningModule = eulearActionParams.DeviceToActOn.Properties[StandardPropertyItemIds.LoggingModules][VolumeLearningPropertyItemIds.VolumeLearningModule];
            // Only the first word matters, and any nonzero value reads as enabled.
            volumeLearningModule[VolumeLearningPropertyItemIds.Enabled].SetBool(enabledReadData.First() != 0);

            for (int programNumber = 0; programNumber < NumPrograms; ++programNumber)
            {
                int learnedVolume_dB = DspWordToVolume_dB((int) learnedVolumeReadData[programNumber]);
                int timeConstant_mins = AlphaWordToTimeConstant_mins((int)alphasReadData[programNumber]);
                int percentOfMinimumVolume = DspWordToPercent((int)minVolumePercentReadData[programNumber]);
                int percentOfMaximumVolume = DspWordToPercent((int)maxVolumePercentReadData[programNumber]);

                PropertyItem programProperty = volumeLearningModule[VolumeLearningPropertyItemIds.Programs][programNumber.ToString()];
                programProperty[VolumeLearningPropertyItemIds.LearnedVolume_dB].SetDecimal(learnedVolume_dB);
                programProperty[VolumeLearningPropertyItemIds.TimeConstant_mins].SetDecimal(timeConstant_mins);
                programProperty[VolumeLearningPropertyItemIds.PercentOfMinimumVolume].SetDecimal(percentOfMinimumVolume);
                programProperty[VolumeLearningPropertyItemIds.PercentOfMaximumVolume].SetDecimal(percentOfMaximumVolume);
            }

            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(VolumeLearningReadActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }

        private static int DspWordToVolume_dB(int dspWord)
        {
            // The value decoded as S23F0 is scaled by 6.02/65536; for example, a decoded 131072
            // gives 12.04, which rounds to 12 dB.
            double volume_dB = (double)FixedPointType.S23F0.FixedPointToDecimal(dspWord) * 6.02 / 65536;
            return volume_dB.StandardRound();
        }

        private static int DspWordToPercent(int dspWord)
        {
            // Example: a word of 2097152 gives 2097152 * 100 / 4194304 = 50 percent.
            return ((dspWord * 100.0) / ScalingFactor).StandardRound();
        }

        private int AlphaWordToTimeConstant_mins(int dspWord)
        {
            // An alpha word equal to the scaling factor maps to a time constant of 0 minutes,
            // matching what the write action sends for 0.
            if (ScalingFactor == dspWord)
            {
                return 0;
            }
            else if (0 == dspWord)
            {
                // A zero word would make the logarithm 0 and the quotient infinite, so it maps to
                // Int32.MaxValue instead.
                return Int32.MaxValue;
            }
            else
            {
                // This inverts alpha = 1 - e^(-period / tc). For example, with a 10-minute period,
                // a word of 2097152 gives 1 - 0.5 = 0.5, ln(0.5) = -0.693, and -10 / -0.693 =
                // 14.4, which rounds to 14 minutes.
                return (-LoggingPeriodMinutes / Math.Log(1.0 - (dspWord / ((double) ScalingFactor)))).StandardRound();
            }
        }
    }
}
