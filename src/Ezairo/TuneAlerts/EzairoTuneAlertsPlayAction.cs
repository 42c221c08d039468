/*
 * Plays one tune alert on the device. The caller picks an event by name from a choice property,
 * and the shared TuneAlertsEventsInfo resolves that name to the variant's numeric event id. A play
 * command for that id is then sent over the connection.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.TuneAlerts
{
    using System.Collections.Generic;
    using TorreVik.Eulear.EulearApi.PropertyItems;
    using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.TuneAlerts;

    internal class EzairoTuneAlertsPlayAction : EulearAction
    {
        public EzairoTuneAlertsPlayAction(TuneAlertsEventsInfo eventsInfo)
        {
            this.EventsInfo = eventsInfo;
        }

        public TuneAlertsEventsInfo EventsInfo { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var eventNameProperty = eulearActionParams.PropertyToActOn[TuneAlertsPlayActionIds.EventNameToPlay];
            var eventIdentifier = eventNameProperty.AsChoice().Value;
            string eventName = eventIdentifier.ChoiceIdentifier;
            // The event name is resolved by the same TuneAlertsEventsInfo that built the choice
            // list in CreateActionDefinition, so the offered choices and the resolved ids come
            // from one mapping.
            var cmdToPlay = EzairoTuneAlertsCommandCalculator.GetPlayCommandForEventId(this.EventsInfo.EventIdFromEventName(eventName));
            // The command is sent with a payload of 16 zero words. Nothing is read back from the
            // device, so the action returns an empty result.
            var zeros = new long[16];
            eulearActionParams.ConnectionAgent.SendData(cmdToPlay, zeros);
            return EulearAction.EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            var propertyItems = new[]
            {
                this.EventsInfo.CreateEventChoicePropertyItem(TuneAlertsPlayActionIds.EventNameToPlay)
            };
            return new PropertyGroup(TuneAlertsPlayActionIds.Action, propertyItems);
        }

        public override IEnumerable<string> GetTags() => StandardTags.EmptyTags;

        public override bool IsPublic() => true;
    }
}
