/*
 * Writes the TuneAlerts configuration block through the configuration commands rather than a
 * per-event block. The module's InjectAtInput flag becomes word 0 as 1 or 0, and the block is
 * padded to 16 words. Unlike the event write, it reads no calibration curves and makes no range
 * checks.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.TuneAlerts
{
    internal class EzairoTuneAlertsWriteConfigAction : EulearAction
    {
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            ConnectionAgent connectionAgent = eulearActionParams.ConnectionAgent;
            CommandHistory commandHistory = eulearActionParams.CommandHistories[CommandHistoryIds.GlobalModuleRAM];

            int blockZeroReadCommand = EzairoTuneAlertsCommandCalculator.GetReadConfigurationCommand();
            int blockZeroWriteCommand = EzairoTuneAlertsCommandCalculator.GetWriteConfigurationCommand();

            var readerWriter = new EzairoReaderWriter16WordBlocks(18,
                                                                  connectionAgent, commandHistory, blockZeroWriteCommand,
                                                                  blockZeroReadCommand);

            // This is the same module-level InjectAtInput item that the event write action uses to
            // choose between the input and output calibration curve.
            bool isEnabled = eulearActionParams
                .DeviceToActOn
                .Properties[PropertyItemIds.Framework.StandardPropertyItemIds.GlobalModules]
                [PropertyItemIds.TuneAlerts.TuneAlertsPropertyItemIds.TuneAlertsModule]
                [PropertyItemIds.TuneAlerts.TuneAlertsPropertyItemIds.InjectAtInput].AsBool();

            long[] words = {isEnabled ? 1 : 0}; // First word is InjectAtInput boolean

            // PadOrTruncate fills words 1 to 15 with zero, so every call writes a full 16-word
            // block and those words go to the device as zero.
            readerWriter.Write(0, words.PadOrTruncate(16, 0L));

            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.TuneAlerts.TuneAlertsWriteConfigActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }
    }
}
