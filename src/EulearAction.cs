/*
 * Defines the action contract, the parameter bundle passed to every action, and helper extensions
 * that actions use to call each other. Helpers look up other actions through ActionStore and run
 * them with the same params. They also read the device's properties and copy command histories
 * between the RAM slot and per-program EEPROM slots. The params object has private setters, and
 * its copy methods build new bundles that reuse every other reference.
 */
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi
{
	using TorreVik.Eulear.EulearApi.History;
	using TorreVik.Eulear.EulearApi.PropertyItems;
	using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;

	internal abstract class EulearAction
	{
		/// <summary>
		/// A single shared empty array that actions can return when they produce no items.
		/// </summary>
		protected static readonly IEnumerable<PropertyItem> EmptyActionResult = new PropertyItem[] { };

		public abstract IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams);
		public abstract PropertyGroup CreateActionDefinition();
		public abstract IEnumerable<string> GetTags();
		public abstract bool IsPublic();
	}

	internal class EulearActionParams
	{
		/// <summary>
		/// This overload supplies a new TimeServices; the other one lets callers pass their own.
		/// </summary>
		public EulearActionParams(Device deviceToActOn,
		                          PropertyItem propertyToActOn,
		                          ConnectionAgent connectionAgent,
		                          CommandHistories commandHistories,
		                          EulearActionStore actionStore)
			: this(deviceToActOn, propertyToActOn, connectionAgent, commandHistories, actionStore, new TimeServices())
		{
		}

		public EulearActionParams(Device deviceToActOn,
		                          PropertyItem propertyToActOn,
		                          ConnectionAgent connectionAgent,
		                          CommandHistories commandHistories,
		                          EulearActionStore actionStore,
		                          TimeServices timeServices)
		{
			// Only commandHistories is checked for null; the other arguments are stored as given.
			if (commandHistories == null)
			{
				throw new System.ArgumentNullException("commandHistories");
			}

			DeviceToActOn = deviceToActOn;
			PropertyToActOn = propertyToActOn;
			ConnectionAgent = connectionAgent;
			CommandHistories = commandHistories;
			ActionStore = actionStore;
			TimeServices = timeServices;
		}

		public Device DeviceToActOn { get; private set; }
		public PropertyItem PropertyToActOn { get; private set; }
		public ConnectionAgent ConnectionAgent { get; private set; }
		public CommandHistories CommandHistories { get; private set; }
		public EulearActionStore ActionStore { get; private set; }
		public TimeServices TimeServices { get; private set; }

		/// <summary>
		/// Every other field is passed through unchanged, so the copy shares the same device,
		/// agent, histories, store and TimeServices.
		/// </summary>
		public EulearActionParams CopyWithNewPropertyToActOn(PropertyItem propertyToActOn)
		{
			return new EulearActionParams(DeviceToActOn, propertyToActOn, ConnectionAgent, CommandHistories, ActionStore, TimeServices);
		}

		public EulearActionParams CopyWithNewConnectionAgent(ConnectionAgent connectionAgent)
		{
			return new EulearActionParams(DeviceToActOn, PropertyToActOn, connectionAgent, CommandHistories, ActionStore, TimeServices);
		}
	}

	internal static class EulearActionParamsExtensions
	{
		public static IEnumerable<decimal> GetGainAdjusts(this EulearActionParams eulearActionParams)
		{
			// This check turns a missing action into a clear InvalidOperationException instead of
			// a dictionary lookup failure.
			if (!eulearActionParams.ActionStore.ContainsEulearActionWithName(GetGainAdjustActionIds.Action))
			{
				throw new System.InvalidOperationException(GetGainAdjustActionIds.Action + " not available.");
			}

			// Runs the gain-adjust action with these same params and keeps only its first item; an
			// empty result gives null through FirstOrDefault, and a non-null item of another type
			// also gives null through the as-cast.
			var pureTone250hzGainAdjust =
				eulearActionParams.ActionStore.GetEulearActionByName(GetGainAdjustActionIds.Action).DoAction(eulearActionParams).FirstOrDefault() as
				NumericCollectionPropertyItem;
			if (pureTone250hzGainAdjust == null)
			{
				throw new System.InvalidOperationException(GetGainAdjustActionIds.Action + " DoAction did not return a NumericCollectionPropertyItem.");
			}

			return pureTone250hzGainAdjust.Values;
		}

		public static PropertyGroup GetCalibrationPropertyGroup(this EulearActionParams eulearActionParams)
		{
			// A direct cast, so a Properties entry that is not a PropertyGroup throws
			// InvalidCastException.
			return (PropertyGroup)eulearActionParams.DeviceToActOn.Properties[StandardPropertyItemIds.CalibrationModule];
		}

		public static ProgramInfo CreateProgramInfo(this EulearActionParams eulearActionParams, string programIndexPropertyId, int maxNumberOfPrograms)
		{
			// The decimal is truncated toward zero, so 2.7 becomes 2 and -0.5 becomes 0, which
			// passes the range check.
			var programIndex = (int)eulearActionParams.PropertyToActOn[programIndexPropertyId].GetDecimal();

			// Valid indices are 0 to maxNumberOfPrograms - 1; with a maximum of 4, index 4 throws.
			if (programIndex < 0 || programIndex >= maxNumberOfPrograms)
			{
				throw new System.ArgumentException("Program index out of range");
			}

			var createProgramInfo = new ProgramInfo(eulearActionParams.DeviceToActOn, programIndex);
			return createProgramInfo;
		}

		public static void SubmitDataForAllProgramModules(this EulearActionParams eulearActionParams)
		{
			// Runs every action carrying the submit tag, in the order the store yields them, and
			// discards their results.
			foreach (var action in eulearActionParams.ActionStore.GetEulearActionsWithTag(StandardTags.ProgramModuleSubmitAction))
			{
				action.DoAction(eulearActionParams);
			}
		}

		public static void ProgramHistoryCopyRamToEepromFor(this CommandHistories commandHistories, int programIndex)
		{
			// Overwrites the EEPROM history of the given program with the RAM history; the method
			// below copies the other way.
			commandHistories[CommandHistoryIds.ProgramEEPROM(programIndex)]
				.ReplaceWith(commandHistories[CommandHistoryIds.ProgramRAM]);
		}

		public static void ProgramHistoryCopyEepromToRamFor(this CommandHistories commandHistories, int programIndex)
		{
			commandHistories[CommandHistoryIds.ProgramRAM]
				.ReplaceWith(commandHistories[CommandHistoryIds.ProgramEEPROM(programIndex)]);
		}
	}
}
