/*
 * Reads the tune-alerts configuration block from global module RAM and copies one flag into the
 * device model. If the first word read is nonzero, InjectAtInput is set true; otherwise it is set
 * false. The block reader/writer is built with an 18-word size and both the read and write
 * configuration commands, but only a read is issued here.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.TuneAlerts
{
    using System.Collections.Generic;
    using System.Linq;
    using TorreVik.Eulear.EulearApi.History;
    using TorreVik.Eulear.EulearApi.PropertyItems;
    using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;
    using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.TuneAlerts;

    internal class EzairoTuneAlertsReadConfigAction : EulearAction
    {
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var connection = eulearActionParams.ConnectionAgent;
            var readHistory = eulearActionParams.CommandHistories[CommandHistoryIds.GlobalModuleRAM];
            var readCommand = EzairoTuneAlertsCommandCalculator.GetReadConfigurationCommand();
            var writeCommand = EzairoTuneAlertsCommandCalculator.GetWriteConfigurationCommand();

            var sizeInWords = 18;
            var readerWriter = new EzairoReaderWriter16WordBlocks(sizeInWords, connection, readHistory, writeCommand, readCommand);
            // Only the first element returned by Read(0, 1) is inspected, and First() throws if
            // the read yields no elements.
            var firstWordRead = readerWriter.Read(0, 1).First();

            var injectAtInput = firstWordRead != 0;
            eulearActionParams.DeviceToActOn
                .Properties[StandardPropertyItemIds.GlobalModules]
                    [TuneAlertsPropertyItemIds.TuneAlertsModule]
                    [TuneAlertsPropertyItemIds.InjectAtInput].SetBool(injectAtInput);

            return EulearAction.EmptyActionResult;
        }

        /// <summary>
        /// The action takes no inputs, so its definition is an empty property group.
        /// </summary>
        public override PropertyGroup CreateActionDefinition() => new PropertyGroup(TuneAlertsReadConfigActionIds.Action);

        public override IEnumerable<string> GetTags() => StandardTags.EmptyTags;

        public override bool IsPublic() => true;
    }
}
