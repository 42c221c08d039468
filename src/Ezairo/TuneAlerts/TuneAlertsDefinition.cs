/*
 * Describes the tune-alerts global module (module number 47) for the two firmware variants it
 * supports, and holds a default note sequence for each alert event. Support is judged from the
 * firmware's module info: the low 7 bits of the module variant word must be 3 or 4, and the module
 * version must pass IsWithin(2, 2). When a variant is supported, the module definition builds a
 * name-to-event-id map for that variant and uses it to create both the action set and the module
 * properties. It then fills each event's note array with its defaults, resized to the
 * notes-per-tune count decoded from the same variant word. When no variant is supported, every
 * override except GetTags returns its empty result.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.TuneAlerts
{
    using System.Linq;
    using TorreVik.Eulear.EulearApi.PropertyItems;
    using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.TuneAlerts;
    using TorreVik.Eulear.Utilities;

    /// <summary>
    /// Static table of default tunes keyed by event name. Each tune is an array of TuneAlertNote
    /// values whose Level, Frequency and Duration are later written to the Level_dB, Frequency_Hz
    /// and Duration_ms properties.
    /// </summary>
    internal static class EzairoTuneAlertsDefaultNotes
    {
        /// <summary>
        /// Filler note used when a default tune is shorter than the firmware's notes per tune. All
        /// three of its values are zero.
        /// </summary>
        public static readonly TuneAlertNote EmptyNote = new TuneAlertNote(0, 0, 0);

        /// <summary>
        /// Program N's tune holds N+1 copies of one note, separated by N identical in-between
        /// notes. So Program0 has 1 entry and Program5 has 11, and each program uses its own
        /// frequency value.
        /// </summary>
        private static readonly TuneAlertNote[] Program0Notes = new[] { new TuneAlertNote(70, 1047, 250) };
        private static readonly TuneAlertNote[] Program1Notes = new[] { new TuneAlertNote(70, 1175, 250), new TuneAlertNote(0, 50, 63), new TuneAlertNote(70, 1175, 250) };
        private static readonly TuneAlertNote[] Program2Notes = new[] { new TuneAlertNote(70, 1319, 250), new TuneAlertNote(0, 50, 63), new TuneAlertNote(70, 1319, 250), new TuneAlertNote(0, 50, 63), new TuneAlertNote(70, 1319, 250) };
        private static readonly TuneAlertNote[] Program3Notes = new[] { new TuneAlertNote(70, 1397, 250), new TuneAlertNote(0, 50, 63), new TuneAlertNote(70, 1397, 250), new TuneAlertNote(0, 50, 63), new TuneAlertNote(70, 1397, 250), new TuneAlertNote(0, 50, 63), new TuneAlertNote(70, 1397, 250) };
        private static readonly TuneAlertNote[] Program4Notes = new[] { new TuneAlertNote(70, 1568, 250), new TuneAlertNote(0, 50, 63), new TuneAlertNote(70, 1568, 250), new TuneAlertNote(0, 50, 63), new TuneAlertNote(70, 1568, 250), new TuneAlertNote(0, 50, 63), new TuneAlertNote(70, 1568, 250), new TuneAlertNote(0, 50, 63), new TuneAlertNote(70, 1568, 250) };
        private static readonly TuneAlertNote[] Program5Notes = new[] { new TuneAlertNote(70, 1760, 250), new TuneAlertNote(0, 50, 63), new TuneAlertNote(70, 1760, 250), new TuneAlertNote(0, 50, 63), new TuneAlertNote(70, 1760, 250), new TuneAlertNote(0, 50, 63), new TuneAlertNote(70, 1760, 250), new TuneAlertNote(0, 50, 63), new TuneAlertNote(70, 1760, 250), new TuneAlertNote(0, 50, 63), new TuneAlertNote(70, 1760, 250) };
        private static readonly TuneAlertNote[] StandbyNotes = new[] { new TuneAlertNote(70, 1397, 500), new TuneAlertNote(70, 1319, 500), new TuneAlertNote(70, 1175, 500), new TuneAlertNote(70, 1047, 500) };
        private static readonly TuneAlertNote[] BleRingNotes = new[] { new TuneAlertNote(70, 1047, 90), new TuneAlertNote(0, 50, 20), new TuneAlertNote(70, 1047, 90) };
        private static readonly TuneAlertNote[] BleOnConnectedNotes = new[] { new TuneAlertNote(70, 1047, 90), new TuneAlertNote(0, 50, 20), new TuneAlertNote(70, 1319, 90) };
        private static readonly TuneAlertNote[] BleOnDisconnectedNotes = new[] { new TuneAlertNote(70, 1319, 90), new TuneAlertNote(0, 50, 20), new TuneAlertNote(70, 1047, 90) };
        private static readonly TuneAlertNote[] BleOnLinkLostNotes = new[] { new TuneAlertNote(70, 1319, 90), new TuneAlertNote(0, 50, 20), new TuneAlertNote(70, 1175, 90), new TuneAlertNote(0, 50, 20), new TuneAlertNote(70, 1047, 90) };
        private static readonly TuneAlertNote[] LowBatteryWarningNotes = new[] { new TuneAlertNote(70, 1047, 250), new TuneAlertNote(70, 1175, 250), new TuneAlertNote(70, 1047, 250), new TuneAlertNote(70, 1175, 250), new TuneAlertNote(70, 1047, 250), new TuneAlertNote(70, 1175, 250) };
        private static readonly TuneAlertNote[] BatteryDeadNotes = new[] { new TuneAlertNote(70, 1047, 500), new TuneAlertNote(70, 1175, 150), new TuneAlertNote(70, 1047, 500), new TuneAlertNote(70, 1175, 150), new TuneAlertNote(70, 1047, 500), new TuneAlertNote(70, 1175, 150), new TuneAlertNote(70, 1047, 500) };
        private static readonly TuneAlertNote[] PowerupDelayNotes = new[] { new TuneAlertNote(70, 880, 250), new TuneAlertNote(0, 50, 1250) };
        private static readonly TuneAlertNote[] PowerupRampNotes = new[] { new TuneAlertNote(70, 1047, 40), new TuneAlertNote(70, 1175, 40), new TuneAlertNote(70, 1319, 40), new TuneAlertNote(70, 1397, 40), new TuneAlertNote(0, 50, 500) };
        private static readonly TuneAlertNote[] VolumeUpNotes = new[] { new TuneAlertNote(70, 1047, 90), new TuneAlertNote(0, 50, 20), new TuneAlertNote(70, 1175, 90) };
        private static readonly TuneAlertNote[] VolumeDownNotes = new[] { new TuneAlertNote(70, 1175, 90), new TuneAlertNote(0, 50, 20), new TuneAlertNote(70, 1047, 90) };
        private static readonly TuneAlertNote[] VolumeMinNotes = new[] { new TuneAlertNote(70, 1047, 50) };
        private static readonly TuneAlertNote[] VolumeMaxNotes = new[] { new TuneAlertNote(70, 1175, 50) };

        /// <summary>
        /// Returns null for a name that has no defaults instead of throwing; SetDefaultNotes relies
        /// on this to skip property items with no entry. The stored array itself is returned, not a
        /// copy, so writing into it would change the defaults for every later call.
        /// </summary>
        public static TuneAlertNote[] GetDefaultTuneAlertNotesFor(string eventName)
        {
            if (!EventToNotesMap.ContainsKey(eventName))
            {
                return null;
            }

            return EventToNotesMap[eventName];
        }

        /// <summary>
        /// Static field initializers run in textual order, so this map must stay declared after the
        /// note arrays it references. If it were moved above them, it would capture null arrays.
        /// Its keys are the same identifiers used for the module's property items, including the
        /// Ble events that only variant 4 gives ids to.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, TuneAlertNote[]> EventToNotesMap = new System.Collections.Generic.Dictionary<string, TuneAlertNote[]>
        {
            { TuneAlertsPropertyItemIds.Program(0), Program0Notes },
            { TuneAlertsPropertyItemIds.Program(1), Program1Notes },
            { TuneAlertsPropertyItemIds.Program(2), Program2Notes },
            { TuneAlertsPropertyItemIds.Program(3), Program3Notes },
            { TuneAlertsPropertyItemIds.Program(4), Program4Notes },
            { TuneAlertsPropertyItemIds.Program(5), Program5Notes },
            { TuneAlertsPropertyItemIds.LowBatteryWarning, LowBatteryWarningNotes },
            { TuneAlertsPropertyItemIds.BatteryDead, BatteryDeadNotes },
            { TuneAlertsPropertyItemIds.PowerupDelay, PowerupDelayNotes },
            { TuneAlertsPropertyItemIds.PowerupRamp, PowerupRampNotes },
            { TuneAlertsPropertyItemIds.VolumeUp, VolumeUpNotes },
            { TuneAlertsPropertyItemIds.VolumeDown, VolumeDownNotes },
            { TuneAlertsPropertyItemIds.VolumeMin, VolumeMinNotes },
            { TuneAlertsPropertyItemIds.VolumeMax, VolumeMaxNotes },
            { TuneAlertsPropertyItemIds.Standby, StandbyNotes},
            { TuneAlertsPropertyItemIds.BleRinging, BleRingNotes },
            { TuneAlertsPropertyItemIds.BleOnConnected, BleOnConnectedNotes },
            { TuneAlertsPropertyItemIds.BleOnDisconnected, BleOnDisconnectedNotes },
            { TuneAlertsPropertyItemIds.BleOnLinkLoss, BleOnLinkLostNotes },
        };
    }

    /// <summary>
    /// Each public override recomputes the support info from the FirmwareInfo passed to it rather
    /// than caching it between calls.
    /// </summary>
    internal class EzairoTuneAlertsModuleDefinition : BaseModuleDefinitionImpl
    {
        /// <summary>
        /// Looked up in the firmware's module info, and reported as consumed only when a variant is
        /// supported.
        /// </summary>
        private const int EzairoTuneAlertsModuleNumber = 47;

        public override System.Collections.Generic.IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            FirmwareInfo firmwareInfo = moduleDefinitionParams.FirmwareInfo;
            TuneAlertsSupportInfo tuneAlertsSupportInfo = GetTuneAlertsSupportInfo(firmwareInfo);
            if (!tuneAlertsSupportInfo.AnyVariantSupported)
            {
                return NoActions;
            }

            // The same eventsInfo instance is shared by the play, read-header and write actions,
            // so they all resolve event names to identical ids. The two configuration actions do
            // not take it.
            var eventsInfo = CreateTuneAlertsEventsInfo(tuneAlertsSupportInfo);
            // The write action also receives the firmware's FFT bin count and its sample rate,
            // cast to decimal.
            return new EulearAction[]
            {
                new EzairoTuneAlertsReadConfigAction(),
                new EzairoTuneAlertsWriteConfigAction(),
                new EzairoTuneAlertsPlayAction(eventsInfo),
                new EzairoTuneAlertsReadHeaderAction(eventsInfo),
                new EzairoTuneAlertsWriteAction(eventsInfo, firmwareInfo.NumberOfFftBins, (decimal)firmwareInfo.SampleRateHz),
            };
        }

        public override System.Collections.Generic.IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            if (!GetTuneAlertsSupportInfo(firmwareInfo).AnyVariantSupported)
            {
                return NoModulesConsumed;
            }

            return new[] { EzairoTuneAlertsModuleNumber };
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            var tuneAlertsSupportInfo = GetTuneAlertsSupportInfo(moduleDefinitionParams.FirmwareInfo);
            if (!tuneAlertsSupportInfo.AnyVariantSupported)
            {
                return NoProperties;
            }

            // NotesPerTune dereferences the module info without checking it. It is read only after
            // AnyVariantSupported has confirmed the module info is non-null.
            var notesPerTune = tuneAlertsSupportInfo.NotesPerTune;
            TuneAlertsEventsInfo eventsInfo = CreateTuneAlertsEventsInfo(tuneAlertsSupportInfo);
            // Properties must be created first, because SetDefaultNotes writes into the note
            // arrays this call creates.
            PropertyGroup tuneAlertsModule = eventsInfo.CreateModuleProperties(notesPerTune, true);
            SetDefaultNotes(tuneAlertsModule, notesPerTune);

            return tuneAlertsModule;
        }

        public override System.Collections.Generic.IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            if (!GetTuneAlertsSupportInfo(firmwareInfo).AnyVariantSupported)
            {
                return NoCalibrationIdsRequired;
            }

            return new int[] { 1, 3 };
        }

        public override System.Collections.Generic.IEnumerable<string> GetTags()
        {
            // Tags are returned regardless of firmware support, unlike the results of the other
            // overrides.
            return new[] { StandardTags.GlobalModule };
        }

        /// <summary>
        /// Walks the module's top-level items. For each item whose identifier has a default tune,
        /// it writes exactly notesPerTune notes into the item's Notes array, addressed by the index
        /// strings "0", "1" and so on. Example with notesPerTune 4: Program2's 5 entries are cut to
        /// the first 4, and Program0's single note is followed by three EmptyNote entries.
        /// </summary>
        private static void SetDefaultNotes(PropertyGroup tuneAlertsModule, int notesPerTune)
        {
            foreach (PropertyItem tuneAlert in tuneAlertsModule)
            {
                var notes = EzairoTuneAlertsDefaultNotes.GetDefaultTuneAlertNotesFor(tuneAlert.Identifier);
                if (notes != null)
                {
                    // ToArray materializes the resized sequence so it can be indexed. The loop
                    // reads indexes 0 to notesPerTune-1, so the resized result must have at least
                    // notesPerTune entries.
                    var notesResized = notes.PadOrTruncate(notesPerTune, EzairoTuneAlertsDefaultNotes.EmptyNote).ToArray();
                    var NoteArray = tuneAlert[TuneAlertsPropertyItemIds.Notes];
                    for (int i = 0; i < notesPerTune; i++)
                    {
                        TuneAlertNote note = notesResized[i];
                        var noteProperties = NoteArray[i.ToString()];
                        noteProperties[TuneAlertsNotePropertyItemIds.Level_dB].SetDecimal(note.Level);
                        noteProperties[TuneAlertsNotePropertyItemIds.Frequency_Hz].SetDecimal(note.Frequency);
                        noteProperties[TuneAlertsNotePropertyItemIds.Duration_ms].SetDecimal(note.Duration);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the event-name to firmware event-id map for the detected variant. Variant 3
        /// defines 15 events, with the programs at ids 10 to 15. Variant 4 moves the programs to 14
        /// to 19 and puts the four Ble events at 10 to 13. Ids 0 to 9 are the same in both, and
        /// neither assigns id 2. If neither variant is supported the map is empty, but both callers
        /// check AnyVariantSupported first.
        /// </summary>
        private static TuneAlertsEventsInfo CreateTuneAlertsEventsInfo(TuneAlertsSupportInfo tuneAlertsSupportInfo)
        {
            var eventNamesAndIds = new System.Collections.Generic.Dictionary<string, int>();
            if (tuneAlertsSupportInfo.Variant3Supported)
            {
                eventNamesAndIds[TuneAlertsPropertyItemIds.Program(0)] = 10;
                eventNamesAndIds[TuneAlertsPropertyItemIds.Program(1)] = 11;
                eventNamesAndIds[TuneAlertsPropertyItemIds.Program(2)] = 12;
                eventNamesAndIds[TuneAlertsPropertyItemIds.Program(3)] = 13;
                eventNamesAndIds[TuneAlertsPropertyItemIds.Program(4)] = 14;
                eventNamesAndIds[TuneAlertsPropertyItemIds.Program(5)] = 15;
                eventNamesAndIds[TuneAlertsPropertyItemIds.LowBatteryWarning] = 0;
                eventNamesAndIds[TuneAlertsPropertyItemIds.BatteryDead] = 1;
                eventNamesAndIds[TuneAlertsPropertyItemIds.PowerupDelay] = 3;
                eventNamesAndIds[TuneAlertsPropertyItemIds.PowerupRamp] = 4;
                eventNamesAndIds[TuneAlertsPropertyItemIds.VolumeDown] = 5;
                eventNamesAndIds[TuneAlertsPropertyItemIds.VolumeUp] = 6;
                eventNamesAndIds[TuneAlertsPropertyItemIds.VolumeMin] = 7;
                eventNamesAndIds[TuneAlertsPropertyItemIds.VolumeMax] = 8;
                eventNamesAndIds[TuneAlertsPropertyItemIds.Standby] = 9;
            }
            else if (tuneAlertsSupportInfo.Variant4Supported)
            {
                eventNamesAndIds[TuneAlertsPropertyItemIds.Program(0)] = 14;
                eventNamesAndIds[TuneAlertsPropertyItemIds.Program(1)] = 15;
                eventNamesAndIds[TuneAlertsPropertyItemIds.Program(2)] = 16;
                eventNamesAndIds[TuneAlertsPropertyItemIds.Program(3)] = 17;
                eventNamesAndIds[TuneAlertsPropertyItemIds.Program(4)] = 18;
                eventNamesAndIds[TuneAlertsPropertyItemIds.Program(5)] = 19;
                eventNamesAndIds[TuneAlertsPropertyItemIds.LowBatteryWarning] = 0;
                eventNamesAndIds[TuneAlertsPropertyItemIds.BatteryDead] = 1;
                eventNamesAndIds[TuneAlertsPropertyItemIds.PowerupDelay] = 3;
                eventNamesAndIds[TuneAlertsPropertyItemIds.PowerupRamp] = 4;
                eventNamesAndIds[TuneAlertsPropertyItemIds.VolumeDown] = 5;
                eventNamesAndIds[TuneAlertsPropertyItemIds.VolumeUp] = 6;
                eventNamesAndIds[TuneAlertsPropertyItemIds.VolumeMin] = 7;
                eventNamesAndIds[TuneAlertsPropertyItemIds.VolumeMax] = 8;
                eventNamesAndIds[TuneAlertsPropertyItemIds.Standby] = 9;
                eventNamesAndIds[TuneAlertsPropertyItemIds.BleRinging] = 10;
                eventNamesAndIds[TuneAlertsPropertyItemIds.BleOnConnected] = 11;
                eventNamesAndIds[TuneAlertsPropertyItemIds.BleOnDisconnected] = 12;
                eventNamesAndIds[TuneAlertsPropertyItemIds.BleOnLinkLoss] = 13;
            }

            return new TuneAlertsEventsInfo(eventNamesAndIds);
        }

        private static TuneAlertsSupportInfo GetTuneAlertsSupportInfo(FirmwareInfo firmwareInfo)
        {
            // The support checks below treat a null module info as unsupported.
            var tuneAlertsModuleInfo = firmwareInfo.GetModuleInfoIfExistsFor(EzairoTuneAlertsModuleNumber);
            return new TuneAlertsSupportInfo(tuneAlertsModuleInfo);
        }

        /// <summary>
        /// Wraps the firmware's module info and decodes the module variant word: bits 0 to 6 give
        /// the variant number, and bits 7 to 11 give the notes per tune.
        /// </summary>
        private class TuneAlertsSupportInfo
        {
            public TuneAlertsSupportInfo(FirmwareModuleInfo tuneAlertsModuleInfo)
            {
                this.TuneAlertsModuleInfo = tuneAlertsModuleInfo;
            }

            private FirmwareModuleInfo TuneAlertsModuleInfo { get; set; }

            /// <summary>
            /// Variant3Supported and Variant4Supported are mutually exclusive, since Variant cannot
            /// equal both 3 and 4. So the if/else in CreateTuneAlertsEventsInfo picks at most one
            /// table.
            /// </summary>
            public bool AnyVariantSupported => this.Variant3Supported  || this.Variant4Supported;

            public bool Variant3Supported
            {
                get
                {
                    // The null check must come first: && short-circuits, so Variant, which
                    // dereferences the module info, is not evaluated when the module info is null.
                    // Both variants also require the module version to pass IsWithin(2, 2).
                    return this.TuneAlertsModuleInfo != null
                        && this.Variant == 3
                        && this.TuneAlertsModuleInfo.ModuleVersion.IsWithin(2, 2);
                }
            }

            public bool Variant4Supported
            {
                get
                {
                    return this.TuneAlertsModuleInfo != null
                        && this.Variant == 4
                        && this.TuneAlertsModuleInfo.ModuleVersion.IsWithin(2, 2);
                }
            }

            public int NotesPerTune
            {
                get
                {
                    // Example: a variant word of 0x0203 gives (0x0203 & 0x0F80) >> 7 = 0x0200 >> 7
                    // = 4 notes per tune, and Variant gives 0x0203 & 0x7F = 3. The result always
                    // lies between 0 and 31.
                    int notesPerTune = (this.TuneAlertsModuleInfo.ModuleIdentifier.Variant & 0x0F80) >> 7;
                    return notesPerTune;
                }
            }

            private int Variant
            {
                get
                {
                    var v = this.TuneAlertsModuleInfo.ModuleIdentifier.Variant & 0x7F;
                    return v;
                }
            }
        }
    }
}
