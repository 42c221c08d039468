/*
 * Holds a map from event names to numeric event ids and converts in both directions. It turns the
 * map into a choice property whose choices are the names. It also turns a chosen name back into
 * its id, throwing ArgumentException for a name not in the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;

namespace TorreVik.Eulear.EulearApi
{
    internal class EventsInfo
    {
        public IEnumerable<string> EventNames { get { return EventNameToEventIdMap.Keys; } }
        public Dictionary<string, int> EventNameToEventIdMap { get; private set; }

        public EventsInfo(Dictionary<string, int> eventNameToEventIdMap)
        {
            EventNameToEventIdMap = eventNameToEventIdMap;
        }

        /// <summary>
        /// The default choice is the first key in the dictionary's enumeration order. An empty map
        /// makes First throw InvalidOperationException.
        /// </summary>
        public PropertyItem CreateEventChoicePropertyItem(string propertyIdentifier)
        {
            var subevents = EventNames.Select(x => new Choice(x));
            var defaultSubevent = subevents.First();
            return new ChoicePropertyItem(propertyIdentifier, subevents, defaultSubevent);
        }

        public int EventIdFromEventName(string eventName)
        {
            if (!EventNameToEventIdMap.ContainsKey(eventName))
            {
                throw new ArgumentException($"Cannot obtain Event ID. Unknown Event Name '{eventName}'");
            }
            return EventNameToEventIdMap[eventName];
        }
    }
}
