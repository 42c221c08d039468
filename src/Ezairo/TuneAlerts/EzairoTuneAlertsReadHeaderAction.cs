/*
 * Reads the header word of one tune-alert event, chosen by name through the action's choice
 * property. It copies the event's enabled flag and custom id into that event's group under the
 * TuneAlerts module. The events info given at construction builds the event choice list and maps
 * the chosen name to an event id. The command calculator derives the block's read and write
 * commands from that id. The header layout matches what the write action packs: enable bits in the
 * low four bits and the custom id in bits 4–23.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi.Ezairo.TuneAlerts
{
    internal class EzairoTuneAlertsReadHeaderAction : EulearAction
    {
        public EzairoTuneAlertsReadHeaderAction(TuneAlertsEventsInfo eventsInfo)
        {
            EventsInfo = eventsInfo;
        }

        public TuneAlertsEventsInfo EventsInfo { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            string eventName = eulearActionParams.PropertyToActOn[PropertyItemIds.TuneAlerts.TuneAlertsReadHeaderActionIds.EventNameToRead].AsChoice().Value.ChoiceIdentifier;
            int eventId = EventsInfo.EventIdFromEventName(eventName);
            int blockZeroReadCommand = EzairoTuneAlertsCommandCalculator.GetReadCommandForEventId(eventId);
            int blockZeroWriteCommand = EzairoTuneAlertsCommandCalculator.GetWriteCommandForEventId(eventId);
            ConnectionAgent connectionAgent = eulearActionParams.ConnectionAgent;
            CommandHistory commandHistory = eulearActionParams.CommandHistories[CommandHistoryIds.GlobalModuleRAM];
            // Both commands are passed because the constructor takes both; this action only calls
            // Read, on one word at offset 0.
            var readerWriter = new EzairoReaderWriter16WordBlocks(18, connectionAgent, commandHistory, blockZeroWriteCommand, blockZeroReadCommand);

            uint rawEventMetadata = (uint)readerWriter.Read(0, 1).First();
            // Any non-zero low nibble counts as enabled, although the write action only ever sets
            // bit 0.
            bool enabled = (rawEventMetadata & 0xF) != 0;
            // Example: header 0x123 gives enabled true (low nibble 3) and customId 0x12, that is
            // 18.
            int customId = (int)(rawEventMetadata & 0xFFFFF0) >> 4;

            var tuneAlertsModule = eulearActionParams
                                   .DeviceToActOn
                                   .Properties[PropertyItemIds.Framework.StandardPropertyItemIds.GlobalModules]
                                   [PropertyItemIds.TuneAlerts.TuneAlertsPropertyItemIds.TuneAlertsModule]
                                   [eventName];

            tuneAlertsModule[PropertyItemIds.TuneAlerts.TuneAlertsPropertyItemIds.Enabled].SetBool(enabled);
            tuneAlertsModule[PropertyItemIds.TuneAlerts.TuneAlertsPropertyItemIds.CustomId].SetDecimal(customId);

            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            var propertyItems = new[]
            {
                EventsInfo.CreateEventChoicePropertyItem(PropertyItemIds.TuneAlerts.TuneAlertsReadHeaderActionIds.EventNameToRead)
            };

            return new PropertyGroup(PropertyItemIds.TuneAlerts.TuneAlertsReadHeaderActionIds.Action, propertyItems);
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
