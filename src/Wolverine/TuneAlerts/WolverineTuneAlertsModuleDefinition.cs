/*
 * Plugs the tune-alerts firmware module (module 23) into the framework. It does this only when the
 * firmware reports a supported variant and version of that module. When supported, it builds the
 * property tree sized from the module variant, fills every tune with its default notes, and
 * creates the play, read-header and write actions. All three actions share one events-info object
 * that maps event names to the numeric ids used in device commands. Each public override calls
 * GetFirmwareModuleInfoIfSupported first, so an unsupported module consumes nothing, creates
 * nothing and requires no calibration.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.TuneAlerts;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Wolverine.TuneAlerts
{
	internal class WolverineTuneAlertsModuleDefinition : BaseModuleDefinitionImpl
	{
		private const int TuneAlertsModuleNumber = 23;

		public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
		{
			if (GetFirmwareModuleInfoIfSupported(firmwareInfo) != null)
			{
				return new[] { TuneAlertsModuleNumber };
			}

			return NoModulesConsumed;
		}

		/// <summary>
		/// Unlike some other modules, this returns null rather than an empty group when the module
		/// is unsupported.
		/// </summary>
		public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
		{
			FirmwareModuleInfo firmwareModuleInfo = GetFirmwareModuleInfoIfSupported(moduleDefinitionParams.FirmwareInfo);
			if (firmwareModuleInfo == null)
			{
				return null;
			}

			// Bits 4–7 of the variant give a block count that is converted to a note count. For
			// example, variant 0x0030 gives 3 blocks, which gives 10 notes.
			int numberOfNotes = NumberOfWholeNotesInBlocks((firmwareModuleInfo.ModuleIdentifier.Variant & 0x00F0)>>4);
			TuneAlertsEventsInfo eventsInfo = CreateEventsInfo(firmwareModuleInfo);
			// The property tree must be created with the same note count before SetDefaultNotes
			// runs, because that method indexes note slots "0" to numberOfNotes − 1.
			PropertyGroup tuneAlertsModule = eventsInfo.CreateModuleProperties(numberOfNotes);

			SetDefaultNotes(tuneAlertsModule, numberOfNotes);
			return tuneAlertsModule;
		}

		/// <summary>
		/// Returns an empty list when the module is unsupported. Otherwise the three actions share
		/// one TuneAlertsEventsInfo, so they agree on the same event-name-to-id mapping.
		/// </summary>
		public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
		{
			var eulearActions = new List<EulearAction>();
			FirmwareInfo firmwareInfo = moduleDefinitionParams.FirmwareInfo;
			FirmwareModuleInfo firmwareModuleInfo = GetFirmwareModuleInfoIfSupported(firmwareInfo);
			if (firmwareModuleInfo != null)
			{
				TuneAlertsEventsInfo eventsInfo = CreateEventsInfo(firmwareModuleInfo);
				FftBins fftBins = firmwareInfo.CreateFftBins();

				eulearActions.Add(new WolverineTuneAlertsPlayAction(eventsInfo));
				eulearActions.Add(new WolverineTuneAlertsReadHeaderAction(eventsInfo));
				eulearActions.Add(new WolverineTuneAlertsWriteAction(eventsInfo, fftBins));
			}

			return eulearActions;
		}

		public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
		{
			if (GetFirmwareModuleInfoIfSupported(firmwareInfo) == null)
			{
				return NoCalibrationIdsRequired;
			}

			return new [] {1, 3};
		}

		public override IEnumerable<string> GetTags()
		{
			return new[] { StandardTags.GlobalModule };
		}

		/// <summary>
		/// Support needs three things: the module is present, the low four bits of its variant are
		/// zero, and its version passes either the (1, 1) or the (2, 2) IsWithin check. Otherwise
		/// the result is null.
		/// </summary>
		private FirmwareModuleInfo GetFirmwareModuleInfoIfSupported(FirmwareInfo firmwareInfo)
		{
			FirmwareModuleInfo firmwareModuleInfo = firmwareInfo.GetModuleInfoIfExistsFor(TuneAlertsModuleNumber);
			if (firmwareModuleInfo == null) { return null; }
			if ((firmwareModuleInfo.ModuleIdentifier.Variant & 15) != 0) { return null; }
			if (!firmwareModuleInfo.ModuleVersion.IsWithin(1, 1) && !firmwareModuleInfo.ModuleVersion.IsWithin(2, 2)) { return null; }

			return firmwareModuleInfo;
		}

		/// <summary>
		/// Every child of the module group is cast to PropertyGroup, and LINQ Cast throws
		/// InvalidCastException on any child that is not one. The loop reads modifiedNotes[0] to
		/// [notesPerTune − 1]. With notesPerTune 10, Program2's five defaults are followed by
		/// EmptyNote filler. With notesPerTune 3, only its first three entries are written.
		/// </summary>
		private void SetDefaultNotes(IEnumerable<PropertyItem> tuneAlertsModule, int notesPerTune)
		{
			foreach (var tune in tuneAlertsModule.Cast<PropertyGroup>())
			{
				var newNotes = WolverineTuneAlertsDefaultNotes.GetDefaultTuneAlertNotesFor(tune.Identifier);
				if (newNotes != null)
				{
					var modifiedNotes = newNotes.PadOrTruncate(notesPerTune, WolverineTuneAlertsDefaultNotes.EmptyNote)
						.ToArray();
					PropertyItem notesItem = tune[TuneAlertsPropertyItemIds.Notes];
					for (int noteIndex = 0; noteIndex < notesPerTune; noteIndex++)
					{
						TuneAlertNote newNote = modifiedNotes[noteIndex];
						PropertyItem noteItem = notesItem[noteIndex.ToString()];

						noteItem[TuneAlertsNotePropertyItemIds.Level_dB].SetDecimal(newNote.Level);
						noteItem[TuneAlertsNotePropertyItemIds.Frequency_Hz].SetDecimal(newNote.Frequency);
						noteItem[TuneAlertsNotePropertyItemIds.Duration_ms].SetDecimal(newNote.Duration);
					}
				}
			}
		}

		/// <summary>
		/// Ids 0–7 are common to both versions. The (1, 1) version adds Volume as 8, and the (2, 2)
		/// version adds VolumeUp to VolumeMax as 8–11. Every id stays below 16, so each fits in the
		/// four bits the command calculator keeps.
		/// </summary>
		private TuneAlertsEventsInfo CreateEventsInfo(FirmwareModuleInfo tuneAlertsModuleInfo)
		{
			Dictionary<string, int> eventNameToEventIdMap = new Dictionary<string, int>
			{
				{TuneAlertsPropertyItemIds.Program(0), 0},
				{TuneAlertsPropertyItemIds.Program(1), 1},
				{TuneAlertsPropertyItemIds.Program(2), 2},
				{TuneAlertsPropertyItemIds.Program(3), 3},
				{TuneAlertsPropertyItemIds.LowBatteryWarning, 4},
				{TuneAlertsPropertyItemIds.TelecoilTone, 5},
				{TuneAlertsPropertyItemIds.PowerupDelay, 6},
				{TuneAlertsPropertyItemIds.PowerupRamp, 7},
			};

            if (tuneAlertsModuleInfo.ModuleVersion.IsWithin(1, 1))
            {
                eventNameToEventIdMap[TuneAlertsPropertyItemIds.Volume] = 8;
            }

            //ONLY for v2.2 version of Eulear3 firmware
            if (tuneAlertsModuleInfo.ModuleVersion.IsWithin(2, 2))
            {
                eventNameToEventIdMap[TuneAlertsPropertyItemIds.VolumeUp] = 8;
                eventNameToEventIdMap[TuneAlertsPropertyItemIds.VolumeDown] = 9;
                eventNameToEventIdMap[TuneAlertsPropertyItemIds.VolumeMin] = 10;
                eventNameToEventIdMap[TuneAlertsPropertyItemIds.VolumeMax] = 11;
            }
            return new TuneAlertsEventsInfo(eventNameToEventIdMap);
		}

		/// <summary>
		/// This computes 4 × blocks − (blocks + 1) / 3, truncated toward zero. For example, 1 block
		/// gives (int)3.33 = 3, and 3 blocks give (int)(12 − 1.33) = 10. Zero blocks give
		/// (int)(−0.33) = 0, so no note slots are created.
		/// </summary>
		private static int NumberOfWholeNotesInBlocks(int numBlocks)
		{
			return (int) ((numBlocks * 4) - ((numBlocks + 1) / 3f));
		}
	}
}
