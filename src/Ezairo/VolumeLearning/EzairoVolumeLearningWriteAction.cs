/*
 * Writes the volume-learning settings from the logging module's properties to the device, undoing
 * the read action's conversions. GenerateCommandDatas builds every payload eagerly and returns an
 * array. Because of that, all range checks run, and may throw InvalidOperationException, before
 * any data is sent. Five commands follow in a fixed order: enabled flag, time constants, minimum
 * percentages, maximum percentages and learned volumes. Each payload is passed through
 * PadOrTruncate(16, 0), the 16-word block size the read action uses.
 */
using System;
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;
using StandardPropertyItemIds = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework.StandardPropertyItemIds;
using VolumeLearningPropertyItemIds = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VolumeLearning.VolumeLearningPropertyItemIds;
using VolumeLearningWriteActionIds = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VolumeLearning.VolumeLearningWriteActionIds;

namespace TorreVik.Eulear.EulearApi.Ezairo.VolumeLearning
{
    internal class EzairoVolumeLearningWriteAction : EulearAction
    {
        /// <summary>
        /// Must equal the read action's scaling factor (2^22) for written values to read back
        /// unchanged.
        /// </summary>
        const int ScalingFactor = 4194304;

        public EzairoVolumeLearningWriteAction(int numPrograms, int loggingPeriodMinutes)
        {
            NumPrograms = numPrograms;
            LoggingPeriodMinutes = loggingPeriodMinutes;
        }

        public int NumPrograms { get; private set; }
        public int LoggingPeriodMinutes { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            PropertyItem volumeLearningModule = eulearActionParams.DeviceToActOn.Properties[StandardPropertyItemIds.LoggingModules][VolumeLearningPropertyItemIds.VolumeLearningModule];
            IEnumerable<CommandData> commandDatas = GenerateCommandDatas(volumeLearningModule);

            ConnectionAgent connectionAgent = eulearActionParams.ConnectionAgent;

            foreach (CommandData commandData in commandDatas)
            {
                IEnumerable<long> dataToSend = commandData.Data.PadOrTruncate(16, 0);
                connectionAgent.SendData(commandData.CommandId, dataToSend);
            }

            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(VolumeLearningWriteActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }

        private static int VolumeToDspWord(int volume_dB)
        {
            // Example: 6 dB gives 6 * 65536 / 6.02 = 65318.3, which rounds to 65318. The read
            // action turns that back into 6 dB. The product is computed in int, and with the -48
            // to 18 dB range it stays far from overflow.
            return (volume_dB * 65536 / 6.02).StandardRound();
        }

        private static int PercentToDspWord(int percent)
        {
            // The int product stays in range: 100 * 4194304 = 419430400. Example: 50 percent gives
            // 2097152.
            return ((percent * ScalingFactor) / 100.0).StandardRound();
        }

        private int TimeConstantToAlphaWord(int tc)
        {
            // A zero time constant would divide by zero below, so it is sent as the full scaling
            // factor, an alpha of 1.
            if (0 == tc)
            {
                return ScalingFactor;
            }

            // Example: with a 10-minute period and tc of 14, e^(-10/14) = 0.4895, so the word is
            // about 0.5105 * 4194304, roughly 2.14 million. The read action turns that back into
            // 14.
            return ((1.0 - Math.Pow(Math.E, (double)-LoggingPeriodMinutes / tc)) * ScalingFactor).StandardRound();
        }

        private IEnumerable<CommandData> GenerateCommandDatas(PropertyItem volumeLearningModule)
        {
            bool enabled = volumeLearningModule[VolumeLearningPropertyItemIds.Enabled].AsBool();

            // The enabled state goes out as a single word, 1 or 0.
            long[] enabledData = { enabled ? 1L : 0L };
            List<long> timeConstantData = new List<long>();
            List<long> minVolumePercentData = new List<long>();
            List<long> maxVolumePercentData = new List<long>();
            List<long> learnedVolumeData = new List<long>();

            for (int programNumber = 0; programNumber < NumPrograms; programNumber++)
            {
                PropertyItem programProperty = volumeLearningModule[VolumeLearningPropertyItemIds.Programs][programNumber.ToString()];
                decimal learnedVolume_dB = programProperty[VolumeLearningPropertyItemIds.LearnedVolume_dB].GetDecimal();
                decimal timeConstant_mins = programProperty[VolumeLearningPropertyItemIds.TimeConstant_mins].GetDecimal();
                decimal percentMin = programProperty[VolumeLearningPropertyItemIds.PercentOfMinimumVolume].GetDecimal();
                decimal percentMax = programProperty[VolumeLearningPropertyItemIds.PercentOfMaximumVolume].GetDecimal();

                // Ranges are checked on the decimal values before the truncating casts below, so
                // for example 2.7 passes and is sent as 2.
                ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("VolumeLearning Program" + programNumber + " LearnedVolume", "dB", learnedVolume_dB, -48m, 18m);
                ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("VolumeLearning Program" + programNumber + " TimeConstant", "mins", timeConstant_mins, decimal.Zero, int.MaxValue);
                ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("VolumeLearning Program" + programNumber + " PercentMin", string.Empty, percentMin, decimal.Zero, 100m);
                ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("VolumeLearning Program" + programNumber + " PercentMax", string.Empty, percentMax, decimal.Zero, 100m);

                timeConstantData.Add((int)TimeConstantToAlphaWord((int)timeConstant_mins));
                minVolumePercentData.Add((int)PercentToDspWord((int)percentMin));
                maxVolumePercentData.Add((int)PercentToDspWord((int)percentMax));
                learnedVolumeData.Add(VolumeToDspWord((int)learnedVolume_dB));
            }

            // Write command ids are fixed and 4096 apart. They are sent in the order of the array
            // returned below.
            CommandData enabledCommandData = new CommandData(8389602, enabledData);
            CommandData timeConstantCommandData = new CommandData(8393698, timeConstantData);
            CommandData minVolumePercentCommandData = new CommandData(8397794, minVolumePercentData);
            CommandData maxVolumePercentCommandData = new CommandData(8401890, maxVolumePercentData);
            CommandData learnedVolumeCommandData = new CommandData(8405986, learnedVolumeData);

            return new[] { enabledCommandData, timeConstantCommandData, minVolumePercentCommandData, maxVolumePercentCommandData, learnedVolumeCommandData };
        }
    }
}
