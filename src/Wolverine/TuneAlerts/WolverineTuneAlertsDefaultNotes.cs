/*
 * Holds the built-in default note sequences for each tune-alert event, keyed by the same
 * identifier strings the property tree uses. The module definition looks up each tune's identifier
 * here when it builds properties. It then fits the returned notes to the firmware's note count,
 * using EmptyNote as filler. Each sequence is a fixed array of TuneAlertNote values built once
 * when the class is first used.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.TuneAlerts;

namespace TorreVik.Eulear.EulearApi.Wolverine.TuneAlerts
{
	internal static class WolverineTuneAlertsDefaultNotes
	{
		/// <summary>
		/// Filler note used when a default sequence is shorter than the number of note slots the
		/// firmware provides.
		/// </summary>
		public static readonly TuneAlertNote EmptyNote = new TuneAlertNote(0, 0, 0);

		private static readonly TuneAlertNote[] Program0Notes =
			{new TuneAlertNote(70, 1047, 250)};

		/// <summary>
		/// Program N repeats the same tone N+1 times. Each repeat is separated by the shared (0,
		/// 50, 63) entry, so Program1 has three entries and Program3 has seven.
		/// </summary>
		private static readonly TuneAlertNote[] Program1Notes =
			{new TuneAlertNote(70, 1175, 250), new TuneAlertNote(  0,   50,  63), new TuneAlertNote(70, 1175, 250)};

		private static readonly TuneAlertNote[] Program2Notes =
			{new TuneAlertNote(70, 1319, 250), new TuneAlertNote(  0,   50,  63), new TuneAlertNote(70, 1319, 250),
			 new TuneAlertNote(  0,   50,  63), new TuneAlertNote(70, 1319, 250)};

		private static readonly TuneAlertNote[] Program3Notes =
			{new TuneAlertNote(70, 1397, 250), new TuneAlertNote(  0,   50,  63), new TuneAlertNote(70, 1397, 250),
			 new TuneAlertNote(  0,   50,  63), new TuneAlertNote(70, 1397, 250), new TuneAlertNote(  0,   50,  63),
			 new TuneAlertNote(70, 1397, 250)};

		/// <summary>
		/// Six entries that alternate between two tones, with no (0, 50, 63) separator between
		/// them.
		/// </summary>
		private static readonly TuneAlertNote[] LowBatteryWarningNotes =
			{new TuneAlertNote(70, 1047, 250), new TuneAlertNote(70, 1175, 250),
			 new TuneAlertNote(70, 1047, 250), new TuneAlertNote(70, 1175, 250),
			 new TuneAlertNote(70, 1047, 250), new TuneAlertNote(70, 1175, 250)};

		private static readonly TuneAlertNote[] TelecoilToneNotes =
			{new TuneAlertNote(70, 1047, 250), new TuneAlertNote(  0,   50,  63), new TuneAlertNote(70, 1175, 250),
			 new TuneAlertNote(  0,   50,  63), new TuneAlertNote(70, 1319, 250)};

		/// <summary>
		/// A single tone followed by one long (0, 50, 1250) entry, giving two entries in total.
		/// </summary>
		private static readonly TuneAlertNote[] PowerupDelayNotes =
			{new TuneAlertNote(70, 880, 250), new TuneAlertNote(  0, 50, 1250)};

		/// <summary>
		/// Four short 40-unit tones that step through the same values used by Program0–Program3,
		/// followed by a 500-unit closing entry.
		/// </summary>
		private static readonly TuneAlertNote[] PowerupRampNotes =
			{new TuneAlertNote(70, 1047, 40), new TuneAlertNote(70, 1175, 40), new TuneAlertNote(70, 1319, 40),
			 new TuneAlertNote(70, 1397, 40), new TuneAlertNote(70,   50, 500)};

		/// <summary>
		/// The single Volume sequence and the four VolumeUp/Down/Min/Max sequences all have
		/// defaults here. The module definition maps only one of these groups to event ids,
		/// depending on the module version.
		/// </summary>
		private static readonly TuneAlertNote[] VolumeNotes =
            { new TuneAlertNote(70, 1047, 50), new TuneAlertNote(70, 1175, 50) };

        private static readonly TuneAlertNote[] VolumeUpNotes =
            { new TuneAlertNote(75, 1047, 90), new TuneAlertNote(0, 50, 20), new TuneAlertNote(75, 1175, 90) };

        private static readonly TuneAlertNote[] VolumeDownNotes =
            { new TuneAlertNote(75, 1175, 90), new TuneAlertNote(0, 50, 20), new TuneAlertNote(75, 1047, 90) };

        private static readonly TuneAlertNote[] VolumeMinNotes =
            { new TuneAlertNote(75, 1047, 170) };

        private static readonly TuneAlertNote[] VolumeMaxNotes =
            { new TuneAlertNote(75, 1175, 170) };

        /// <summary>
        /// This holds thirteen keys. Any event name not listed here gets no defaults, and its slots
        /// end up padded entirely with EmptyNote.
        /// </summary>
        private static readonly Dictionary<string, TuneAlertNote[]> EventToNotesMap = new Dictionary<string, TuneAlertNote[]>
        {
        	{TuneAlertsPropertyItemIds.Program(0), Program0Notes},
            {TuneAlertsPropertyItemIds.Program(1), Program1Notes},
		    {TuneAlertsPropertyItemIds.Program(2), Program2Notes},
		    {TuneAlertsPropertyItemIds.Program(3), Program3Notes},
		    {TuneAlertsPropertyItemIds.LowBatteryWarning, LowBatteryWarningNotes},
		    {TuneAlertsPropertyItemIds.TelecoilTone, TelecoilToneNotes},
		    {TuneAlertsPropertyItemIds.PowerupDelay, PowerupDelayNotes},
		    {TuneAlertsPropertyItemIds.PowerupRamp, PowerupRampNotes},
			{TuneAlertsPropertyItemIds.Volume, VolumeNotes},
			{TuneAlertsPropertyItemIds.VolumeUp, VolumeUpNotes},
			{TuneAlertsPropertyItemIds.VolumeDown, VolumeDownNotes},
			{TuneAlertsPropertyItemIds.VolumeMin, VolumeMinNotes},
			{TuneAlertsPropertyItemIds.VolumeMax, VolumeMaxNotes}
        };

		/// <summary>
		/// Returns the shared static array itself, not a copy, so a caller that writes into it
		/// changes the defaults for every later lookup. An unknown name yields a new zero-length
		/// array rather than null. A null name makes ContainsKey throw ArgumentNullException.
		/// </summary>
		public static TuneAlertNote[] GetDefaultTuneAlertNotesFor(string eventName)
		{
			if (!EventToNotesMap.ContainsKey(eventName))
			{
				return new TuneAlertNote[0];
			}
			return EventToNotesMap[eventName];
		}
	}
}
