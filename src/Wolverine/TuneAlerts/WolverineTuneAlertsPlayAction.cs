/*
 * Plays a chosen tune-alert event on the device. It reads the selected event name from the
 * action's choice property and converts it to an event id through the shared events info. It then
 * builds the write command for that id and sends a fixed twelve-word payload packed as 20-bit
 * words. The action definition offers only the event names that the events info knows for the
 * connected firmware version.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.TuneAlerts;
using TorreVik.Eulear.Utilities;
using TorreVik.Eulear.Utilities.WordRepacker;

namespace TorreVik.Eulear.EulearApi.Wolverine.TuneAlerts
{
	internal class WolverineTuneAlertsPlayAction : EulearAction
	{
		public WolverineTuneAlertsPlayAction(TuneAlertsEventsInfo eventsInfo)
		{
			EventsInfo = eventsInfo;
		}

		public TuneAlertsEventsInfo EventsInfo { get; private set; }

		public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
		{
			// The choice identifier is the event name string, the same key that
			// TuneAlertsEventsInfo uses for its id lookup.
			string eventNameToPlay = eulearActionParams.PropertyToActOn[TuneAlertsPlayActionIds.EventNameToPlay].AsChoice().Value.ChoiceIdentifier;
			// For example, PowerupRamp (id 7) gives 0x52F | (7 << 11) = 0x3D2F.
			long command = WolverineTuneAlertsCommandCalculator.GetWriteCommandForEventId(EventsInfo.EventIdFromEventName(eventNameToPlay));
			// The first word, 0xFFFFF, has all 20 bits set, and PadOrTruncate fills the remaining
			// eleven words with zero to reach twelve.
			var data = new long[] {0xFFFFF}.PadOrTruncate(12, 0L);
			var packedWords = Word20BitToBytes.Pack(data);
			eulearActionParams.ConnectionAgent.SendData(command, packedWords);
			return EmptyActionResult;
		}

		public override PropertyGroup CreateActionDefinition()
		{
			var eventNameToPlay = EventsInfo.CreateEventChoicePropertyItem(TuneAlertsPlayActionIds.EventNameToPlay);
			return new PropertyGroup(TuneAlertsPlayActionIds.Action, new []{ eventNameToPlay });
		}

		public override IEnumerable<string> GetTags()
		{
			return StandardTags.EmptyTags;
		}

		public override bool IsPublic() { return true; }
	}
}
