/*
 * Reads one tune alert event's header from the device and writes it into the device's property
 * tree. The event is chosen by name through the choice item that CreateActionDefinition builds
 * from EventsInfo. That name maps to an event id and then to a read command, and three words are
 * read. Only the first unpacked value is decoded, into the event's Enabled and CustomId properties
 * under GlobalModules and the tune alerts module. The action itself returns an empty result; the
 * read values end up in the device properties.
 */
namespace TorreVik.Eulear.EulearApi.Wolverine.TuneAlerts
{
    using System.Collections.Generic;
    using System.Linq;
    using TorreVik.Eulear.EulearApi.PropertyItems;
    using TorreVik.Eulear.Utilities.WordRepacker;
    using PropertyItems.PropertyItemIds.Framework;
    using PropertyItems.PropertyItemIds.TuneAlerts;

    internal class WolverineTuneAlertsReadHeaderAction : EulearAction
    {
        public WolverineTuneAlertsReadHeaderAction(TuneAlertsEventsInfo eventsInfo)
        {
            EventsInfo = eventsInfo;
        }

        public TuneAlertsEventsInfo EventsInfo { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var eventName = EventNameFromActionParams(eulearActionParams);
            var commandId = WolverineTuneAlertsCommandCalculator.GetReadCommandForEventId(EventsInfo.EventIdFromEventName(eventName));         

            // Only the first unpacked value is used below, and First throws if the sequence is
            // empty.
            var readWords = eulearActionParams.ConnectionAgent.ReadData(commandId: commandId, numValues: 3);
            var readBytes = Word20BitToBytes.Unpack(readWords);
            HandleReadWords(readBytes, eulearActionParams);

            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            var propertyItems = new[]
            {
                EventsInfo.CreateEventChoicePropertyItem(TuneAlertsReadHeaderActionIds.EventNameToRead)
            };

            return new PropertyGroup(TuneAlertsReadHeaderActionIds.Action, propertyItems);
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }

        private void HandleReadWords(IEnumerable<long> readWords, EulearActionParams eulearActionParams)
        {
            var headerWord = (int)readWords.First();
            // Any nonzero value in the low four bits counts as enabled, while the write action
            // only ever sets bit 0.
            var enabled = (headerWord & 0b1111) != 0;
            // Bits 4 to 19 hold the custom id, so a header of 0x12341 reads as enabled with custom
            // id 0x1234 (4660).
            var customId = (headerWord & 0xFFFF0) >> 4;

            var eventName = EventNameFromActionParams(eulearActionParams);
            // The event's name is the key of its group inside the tune alerts module, the same
            // path the write action reads from.
            var eventEntry = eulearActionParams.DeviceToActOn.Properties[StandardPropertyItemIds.GlobalModules][TuneAlertsPropertyItemIds.TuneAlertsModule][eventName];
            eventEntry[TuneAlertsPropertyItemIds.Enabled].SetBool(enabled);
            eventEntry[TuneAlertsPropertyItemIds.CustomId].SetDecimal(customId);
        }

        private string EventNameFromActionParams(EulearActionParams eulearActionParams)
        {
            // This reads the read-header event-name id that CreateActionDefinition declares.
            return eulearActionParams.PropertyToActOn[TuneAlertsReadHeaderActionIds.EventNameToRead].AsChoice().Value.ChoiceIdentifier;
        }
    }
}
