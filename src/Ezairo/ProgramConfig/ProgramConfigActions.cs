/*
 * Defines the per-program configuration module and its two actions. The module definition claims
 * module 1, requires calibration id 3 and exposes a record data action and a submit action. The
 * record data action stores six program settings as a packed fitting table record and restores
 * them from one. The submit action reads the same settings plus the current input mode and output
 * calibration, validates them through EzairoProgramConfigCalculator, and sends the resulting
 * command words. Input mode is not part of the stored record and is fetched at submit time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.ProgramConfig
{
    internal class EzairoProgramConfigModuleDefinition : BaseModuleDefinitionImpl
    {
        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            return new[] {1};
        }

        /// <summary>
        /// The factory is built with true; which variant that selects is decided inside
        /// ProgramConfigPropertyItemFactory.
        /// </summary>
        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            return new ProgramConfigPropertyItemFactory(true).CreateProperties();
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            // These FFT bins supply the sample rate the calculator uses for beep frequency words.
            var fftBins = moduleDefinitionParams.FirmwareInfo.CreateFftBins();
            return new EulearAction[]
            {
                new EzairoProgramConfigRecordDataAction(moduleDefinitionParams.RecordDataBitValuePackerFactory),
                new EzairoProgramConfigSubmitAction(fftBins)
            };
        }

        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            return new[] {3};
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] {StandardTags.ProgramModule};
        }
    }

    internal class EzairoProgramConfigRecordDataAction : RecordDataAction
    {
        private readonly VariableBitValuePackerFactory bitPackerFactory;
        /// <summary>
        /// Record id that GetFittingTableItem writes and SetFromFittingTable searches for; both
        /// must agree.
        /// </summary>
        private const int EzairoProgramConfigRecordId = 7;

        public EzairoProgramConfigRecordDataAction(VariableBitValuePackerFactory bitPackerFactory)
        {
            this.bitPackerFactory = bitPackerFactory;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.Framework.ProgramConfigRecordDataActionIds.Action);
        }

        /// <summary>
        /// Reads the six settings from the program's config module, truncating each decimal to int.
        /// It packs them in a fixed order and width: beep level 8 bits, beep frequency 16, volume
        /// min 8, volume max 8, flat battery level 8 and flat battery frequency 16, 64 bits in
        /// total. Negative volumes go into their 8-bit fields and are read back as signed.
        /// </summary>
        public override FittingTableItem GetFittingTableItem(PropertyItem program)
        {
            var programConfigModuleItem = program[PropertyItemIds.Framework.ProgramConfigPropertyItemIds.ProgramConfigModule];
            var beepLevel = (int)programConfigModuleItem[PropertyItemIds.Framework.ProgramConfigPropertyItemIds.BeepLevel_dB].GetDecimal();
            var beepFrequency = (int)programConfigModuleItem[PropertyItemIds.Framework.ProgramConfigPropertyItemIds.BeepFrequency_Hz].GetDecimal();
            var volumeMin = (int)programConfigModuleItem[PropertyItemIds.Framework.ProgramConfigPropertyItemIds.VolumeMin_dB].GetDecimal();
            var volumeMax = (int)programConfigModuleItem[PropertyItemIds.Framework.ProgramConfigPropertyItemIds.VolumeMax_dB].GetDecimal();
            var flatBatteryBeepLevel = (int)programConfigModuleItem[PropertyItemIds.Framework.ProgramConfigPropertyItemIds.FlatBatteryBeepLevel_dB].GetDecimal();
            var flatBatteryBeepFrequency = (int)programConfigModuleItem[PropertyItemIds.Framework.ProgramConfigPropertyItemIds.FlatBatteryBeepFrequency_Hz].GetDecimal();

            var bitPacker = bitPackerFactory.GetPacker(true);
            bitPacker.AddValue(beepLevel, 8);
            bitPacker.AddValue(beepFrequency, 16);
            bitPacker.AddValue(volumeMin, 8);
            bitPacker.AddValue(volumeMax, 8);
            bitPacker.AddValue(flatBatteryBeepLevel, 8);
            bitPacker.AddValue(flatBatteryBeepFrequency, 16);
            return new FittingTableItem(EzairoProgramConfigRecordId,
                bitPacker.GetPackedData(24));
        }

        /// <summary>
        /// Restores the six settings from the first record with the matching id. If there is none,
        /// the program is left as it was rather than reset.
        /// </summary>
        public override void SetFromFittingTable(IEnumerable<FittingTableItem> fittingTableItems, PropertyItem program)
        {
            var parsedItem = fittingTableItems.FirstOrDefault(x => x.RecordId == EzairoProgramConfigRecordId);
            if (parsedItem == null)
            {
                return;
            }
            var recordData = parsedItem.RecordData.ToArray();
            // The true here matches the true given to GetPacker, so packing and unpacking use the
            // same mode.
            var bitUnpacker = bitPackerFactory.GetUnpacker(recordData, 24, true);

            var programConfigModuleItem = program[PropertyItemIds.Framework.ProgramConfigPropertyItemIds.ProgramConfigModule];
            var beepLevel = programConfigModuleItem[PropertyItemIds.Framework.ProgramConfigPropertyItemIds.BeepLevel_dB];
            var beepFrequency = programConfigModuleItem[PropertyItemIds.Framework.ProgramConfigPropertyItemIds.BeepFrequency_Hz];
            var volumeMin = programConfigModuleItem[PropertyItemIds.Framework.ProgramConfigPropertyItemIds.VolumeMin_dB];
            var volumeMax = programConfigModuleItem[PropertyItemIds.Framework.ProgramConfigPropertyItemIds.VolumeMax_dB];
            var flatBatteryBeepLevel = programConfigModuleItem[PropertyItemIds.Framework.ProgramConfigPropertyItemIds.FlatBatteryBeepLevel_dB];
            var flatBatteryBeepFrequency = programConfigModuleItem[PropertyItemIds.Framework.ProgramConfigPropertyItemIds.FlatBatteryBeepFrequency_Hz];

            // Fields are read in the same order and widths they were packed in; reordering either
            // side shifts every later field.
            beepLevel.SetDecimal(bitUnpacker.RetrieveBitsAsValue(8));
            beepFrequency.SetDecimal(bitUnpacker.RetrieveBitsAsValue(16));
            // Only the volume fields are read as signed, so a packed -10 dB comes back as -10,
            // while levels and frequencies are read unsigned.
            volumeMin.SetDecimal(bitUnpacker.RetrieveBitsAsSignedValue(8));
            volumeMax.SetDecimal(bitUnpacker.RetrieveBitsAsSignedValue(8));
            flatBatteryBeepLevel.SetDecimal(bitUnpacker.RetrieveBitsAsValue(8));
            flatBatteryBeepFrequency.SetDecimal(bitUnpacker.RetrieveBitsAsValue(16));
        }
    }

    internal class EzairoProgramConfigSubmitAction : EulearAction
    {
        public EzairoProgramConfigSubmitAction(FftBins fftBins)
        {
            FftBins = fftBins;
        }

        /// <summary>
        /// Kept from the module definition so each submit uses the firmware's sample rate.
        /// </summary>
        public FftBins FftBins { get; private set; }

        /// <summary>
        /// Validation runs before anything is sent, so if it throws, no command goes out.
        /// </summary>
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var submitData = ValidateAndGetSubmitData(eulearActionParams);
            var commandHistory = eulearActionParams.CommandHistories[CommandHistoryIds.ProgramRAM];
            eulearActionParams.ConnectionAgent.SendData(submitData.CommandId, submitData.Data, commandHistory);
            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.Framework.ProgramConfigSubmitActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] {StandardTags.ProgramModuleSubmitAction};
        }

        public override bool IsPublic()
        {
            return false;
        }

        private EzairoProgramConfigCalculator.SubmitData ValidateAndGetSubmitData(EulearActionParams eulearActionParams)
        {
            // Output calibration is fetched on every submit, so a changed calibration is picked up
            // without rebuilding the action.
            var outputCal = eulearActionParams.Scheme2OutputCal(false);

            // The input mode comes from running the GetInputModeId action and taking its first
            // result. If that action returns no items, First throws before anything is sent.
            var inputModeId = (int)
            eulearActionParams.ActionStore
                .GetEulearActionByName(PropertyItemIds.Framework.GetInputModeIdActionIds.Action)
                .DoAction(eulearActionParams)
                .First()
                .GetDecimal();

            var programConfigModule = eulearActionParams.PropertyToActOn[PropertyItemIds.Framework.ProgramConfigPropertyItemIds.ProgramConfigModule];
            var beepLeveldB = (int)programConfigModule[PropertyItemIds.Framework.ProgramConfigPropertyItemIds.BeepLevel_dB].GetDecimal();
            var beepFrequencyHz = (int)programConfigModule[PropertyItemIds.Framework.ProgramConfigPropertyItemIds.BeepFrequency_Hz].GetDecimal();
            var volumeMindB = (int)programConfigModule[PropertyItemIds.Framework.ProgramConfigPropertyItemIds.VolumeMin_dB].GetDecimal();
            var volumeMaxdB = (int)programConfigModule[PropertyItemIds.Framework.ProgramConfigPropertyItemIds.VolumeMax_dB].GetDecimal();
            var flatBatteryBeepLeveldB = (int)programConfigModule[PropertyItemIds.Framework.ProgramConfigPropertyItemIds.FlatBatteryBeepLevel_dB].GetDecimal();
            var flatBatteryBeepFrequencyHz = (int)programConfigModule[PropertyItemIds.Framework.ProgramConfigPropertyItemIds.FlatBatteryBeepFrequency_Hz].GetDecimal();

            // A fresh calculator is built per submit from these values, and Validate runs before
            // GetSubmitData.
            var programConfigCalculator =
                new EzairoProgramConfigCalculator(FftBins, outputCal, beepLeveldB, beepFrequencyHz, volumeMindB,
                    volumeMaxdB, inputModeId, flatBatteryBeepLeveldB, flatBatteryBeepFrequencyHz);
            programConfigCalculator.Validate();
            return programConfigCalculator.GetSubmitData();
        }
    }
}
