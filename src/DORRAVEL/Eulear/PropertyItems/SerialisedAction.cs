/*
 * Holds an action identifier and its arguments as serialised property items, and compares actions
 * by value. The static helpers plan device write sequences. GetWriteActionForIdentifier maps a
 * dotted property path to the action that writes it. GetRequiredSubsequentActions adds a trailing
 * commit action when logging or global module actions are present. OptimiseActionOrder rearranges
 * a sequence so the live program's write comes after the other program writes, and the deferred
 * actions follow it. The two sequence helpers are iterators, so their work runs only as the result
 * is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;
using CASAcclimatisation = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CASAcclimatisation;
using DeviceConfig = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.DeviceConfig;
using MDA = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MDA;
using MFI = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MFI;
using NoiseQuietLogging = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.NoiseQuietLogging;
using OmniDirectionalLogging = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.OmniDirectionalLogging;
using PowerIn = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.PowerIn;
using RockerSwitch = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.RockerSwitch;
using Standby = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Standby;
using TelecoilCalibration = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.TelecoilCalibration;
using TuneAlerts = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.TuneAlerts;
using UsageLogging = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.UsageLogging;
using VoicePrompts = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts;
using VolumeLearning = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VolumeLearning;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;

namespace DORRAVEL.Eulear.PropertyItems
{
    /// <summary>
    /// The debugger shows the same "{Identifier [count]}" form that ToString produces.
    /// </summary>
    [DebuggerDisplay("\\{{Identifier,nq} [{System.Linq.Enumerable.Count(Properties)}]\\}")]
    public sealed class SerialisedAction : IEquatable<SerialisedAction>
    {
        /// <summary>
        /// Actions in this set trigger the global module follow-up in GetRequiredSubsequentActions.
        /// Logging actions are detected by IsLoggingModule instead.
        /// </summary>
        private static readonly HashSet<string> KnownGlobalModuleActions = new HashSet<string>(new[] {
            RockerSwitch.RockerSwitchWriteActionIds.Action,
            Standby.StandbyWriteActionIds.Action,
            TuneAlerts.TuneAlertsWriteActionIds.Action,
            TuneAlerts.TuneAlertsWriteConfigActionIds.Action,
            PowerIn.PowerInWriteActionIds.Action,
            TelecoilCalibration.TelecoilCalibrationWriteActionIds.Action,
            MFI.MfiWriteActionIds.Action
        });

        /// <summary>
        /// A group's direct children are serialised with an empty prefix, so each argument's
        /// qualified identifier is just the child's own identifier. A child that is itself a group
        /// makes Serialise throw ArgumentException.
        /// </summary>
        public SerialisedAction(PropertyItem action)
        {
            Identifier = action.Identifier;
            // A non-group item becomes an action with no arguments, and its value is not kept.
            if(!(action is PropertyGroup group))
            {
                Properties = Enumerable.Empty<SerialisedPropertyItem>();
                return;
            }

            // Ignore root group identifier
            Properties = group.Select(p => SerialisedPropertyItem.Serialise(string.Empty, p)).ToList();
        }

        /// <summary>
        /// With no items this produces an action without arguments, which is how the follow-up and
        /// write actions below are built.
        /// </summary>
        public SerialisedAction(string identifier, params SerialisedPropertyItem[] properties)
            :this(identifier, properties.AsEnumerable()) { }

        public SerialisedAction(string identifier, IEnumerable<SerialisedPropertyItem> properties)
        {
            if(properties == null)
            {
                throw new ArgumentNullException(nameof(properties));
            }

            Identifier = identifier;
            // The sequence is stored as given. A lazy sequence is therefore enumerated again by
            // Equals, GetHashCode and ToString.
            Properties = properties;
        }

        public string Identifier { get; }
        public IEnumerable<SerialisedPropertyItem> Properties { get; }
        public override bool Equals(object obj)
        {
            return Equals(obj as SerialisedAction);
        }

        public bool Equals(SerialisedAction other)
        {
            // Properties are compared pairwise in order, and lists of different length are not
            // equal.
            if (other == null || Identifier != other.Identifier)
            {
                return false;
            }

            return Properties.SequenceEqual(other.Properties);
        }

        public override int GetHashCode()
        {
            // Only the first argument and the identifier are hashed, which keeps equal actions
            // hashing alike. Multiplication binds before XOR, so an action with no arguments
            // hashes to 0 ^ identifier hash, which is the identifier hash.
            return (Properties.FirstOrDefault()?.GetHashCode() ?? 0) * 229 ^ Identifier.GetHashCode();
        }

        public override string ToString()
        {
            return $"{{{Identifier} [{Properties.Count()}]}}";
        }

        private static bool IsLoggingModule(string actionIdentifier)
        {
            // Logging covers the CAS acclimatisation action, plus any identifier containing
            // "Logging" other than the combined write action itself, so the follow-up action never
            // counts as one. The && binds before ||.
            return actionIdentifier == CASAcclimatisation.CasAcclimatisationWriteActionIds.Action
                || actionIdentifier.Contains("Logging") && actionIdentifier != WriteLoggingAndGlobalModuleDataActionIds.Action;
        }

        private static bool IsGlobalModule(string actionIdentifier)
        {
            return KnownGlobalModuleActions.Contains(actionIdentifier);
        }
        /// <summary>
        ///     Determines whether any subsequent item actions are required to be executed after the specified
        ///     actions. E.g. If a logging module is being configured, the logging module action should be followed
        ///     by WriteLoggingAndGlobalModuleData.
        /// </summary>
        public static IEnumerable<SerialisedAction> GetRequiredSubsequentActions(IEnumerable<SerialisedAction> actions)
        {
            // Because the method uses yield, this null check runs only when enumeration begins,
            // not when the method is called.
            if(actions == null)
            {
                throw new ArgumentNullException(nameof(actions));
            }

            // At most one action is produced. If any logging action is present, only the combined
            // logging and global follow-up is returned, even when global module actions are also
            // present. Empty input yields nothing.
            if(actions.Any(a => IsLoggingModule(a.Identifier)))
            {
                yield return new SerialisedAction(WriteLoggingAndGlobalModuleDataActionIds.Action);
            }
            else if(actions.Any(a => IsGlobalModule(a.Identifier)))
            {
                yield return new SerialisedAction(WriteGlobalModuleDataActionIds.Action);
            }
        }

        private static bool IsProgramWriteAction(string actionName)
        {
            // These three identifiers all count as program writes for the reordering below.
            return actionName == WriteProgramActionIds.Action
                    || actionName == WriteProgramAndStartupDelayActionIds.Action
                    || actionName == WriteProgramToRamActionIds.Action;
        }

        private static string GetProgramIndexToWrite(IEnumerable<SerialisedPropertyItem> actionArguments)
        {
            // Returns null when no argument has this qualified identifier. Such a write can never
            // match the live program and is passed through in place.
            return actionArguments.FirstOrDefault(p => p.QualifiedIdentifier == WriteProgramActionIds.ProgramIndexToWrite)?.SerialisedValue;
        }

        /// <summary>
        ///     Reorders the specified actions to ensure the live program is written last 
        /// </summary>
        /// <param name="actions">The actions to order</param>
        /// <param name="currentLiveProgram">The current live program (1-based)</param>
        /// <returns></returns>
        public static IEnumerable<SerialisedAction> OptimiseActionOrder(IEnumerable<SerialisedAction> actions, int currentLiveProgram)
        {
            // Non-program actions that arrive after the first program write are held here until
            // after the live program write.
            var cachedItems = new List<SerialisedAction>();
            SerialisedAction cachedLiveProgramWriteAction = null;
            var seenFirstProgramWrite = false;

            // We use the 0-based index for count comparison 
            var liveProgramArgument = (currentLiveProgram - 1).ToString();
            // Example with currentLiveProgram 2 (argument "1") and input A, P0, B, P1, P2, C,
            // where Pn writes index n. A is yielded, P0 is yielded, B is cached, P1 is held back,
            // P2 is yielded and C is cached. The output is A, P0, P2, P1, B, C.
            foreach(var action in actions)
            {
                var isProgramWrite = IsProgramWriteAction(action.Identifier);
                // The flag stays set once any program write has been seen.
                seenFirstProgramWrite |= isProgramWrite;
                if(isProgramWrite)
                {
                    // The necessary parts of each program must be written first (in the order specified), then the live program must be
                    // written last, so that it is enabled and live, and effective supression is not missed
                    if(liveProgramArgument == GetProgramIndexToWrite(action.Properties))
                    {
                        // If several writes target the live program, only the last one is emitted
                        // and the earlier ones are dropped.
                        cachedLiveProgramWriteAction = action;
                        continue;
                    }
                    yield return action;
                }
                else if (seenFirstProgramWrite)
                {
                    cachedItems.Add(action);
                }
                else
                {
                    // Actions before the first program write pass through in their original
                    // position.
                    yield return action;
                }
            }

            // Finally write the live program and any actions run afterwards
            if (cachedLiveProgramWriteAction != null)
            {
                // The live program write follows every other program write.
                yield return cachedLiveProgramWriteAction;
            }
            else if (seenFirstProgramWrite)
            {
                // When programs were written but none of them was the live one, a RAM write of the
                // live program is added so that it still goes last.
                yield return new SerialisedAction(WriteProgramToRamActionIds.Action,
                    new SerialisedPropertyItem(WriteProgramToRamActionIds.ProgramIndexToWrite, liveProgramArgument));
            }

            // Deferred actions keep their original relative order after the live write.
            foreach(var item in cachedItems)
            {
                yield return item;
            }
        }

        /// <summary>
        ///     Gets a corresponding write action for a given item. E.g. if the qualified identifier points to an item
        ///     in the Standby module, this will return the action required to write the Standby module
        /// </summary>
        /// <param name="qualifiedIdentifier">A valid script-qualified identifier</param>
        /// <returns>A valid write action, or null</returns>
        public static SerialisedAction GetWriteActionForIdentifier(string qualifiedIdentifier)
        {
            // Null or empty input throws rather than returning null.
            if(string.IsNullOrEmpty(qualifiedIdentifier))
            {
                throw new ArgumentException("Qualified identifier must not be null or empty");
            }

            // The first segment selects the module. Module branches that read parts[1] or parts[2]
            // throw IndexOutOfRangeException if the path is too short.
            var parts = qualifiedIdentifier.Split('.');

            switch(parts[0])
            {
                case "CalibrationModule":
                    return new SerialisedAction(WriteCalibrationActionIds.Action);

                case "DeviceConfigModule":
                    return new SerialisedAction(DeviceConfig.DeviceConfigWriteActionIds.Action);

                case "GlobalModules":
                    switch (parts[1])
                    {
                        case "TuneAlertsModule":
                            // For "GlobalModules.TuneAlertsModule.X", with X other than
                            // InjectAtInput, this returns the tune alerts write action with
                            // argument EventNameToWrite = "X".
                            if(parts[2].Equals(TuneAlerts.TuneAlertsPropertyItemIds.InjectAtInput))
                            {
                                return new SerialisedAction(TuneAlerts.TuneAlertsWriteConfigActionIds.Action);
                            }

                            return new SerialisedAction(TuneAlerts.TuneAlertsWriteActionIds.Action,
                                new SerialisedPropertyItem(TuneAlerts.TuneAlertsWriteActionIds.EventNameToWrite, parts[2]));

                        case "RockerSwitchModule":
                            return new SerialisedAction(RockerSwitch.RockerSwitchWriteActionIds.Action);

                        case "StandbyModule":
                            return new SerialisedAction(Standby.StandbyWriteActionIds.Action);

                        case "PowerInModule":
                            return new SerialisedAction(PowerIn.PowerInWriteActionIds.Action);

                        case "TelecoilCalibrationModule":
                            return new SerialisedAction(TelecoilCalibration.TelecoilCalibrationWriteActionIds.Action);
                        case "MfiModule":
                            return new SerialisedAction(MFI.MfiWriteActionIds.Action);
                    }

                    // An unrecognised global module has no write action.
                    return null;

                case "LoggingModules":
                    switch (parts[1])
                    {
                        case "CasAcclimatisationModule":
                            return new SerialisedAction(CASAcclimatisation.CasAcclimatisationWriteActionIds.Action);

                        case "NoiseQuietLoggingModule":
                            return new SerialisedAction(NoiseQuietLogging.NoiseQuietLoggingWriteActionIds.Action);

                        case "OmniDirectionalLoggingModule":
                            return new SerialisedAction(OmniDirectionalLogging.OmniDirectionalLoggingWriteActionIds.Action);

                        case "UsageLoggingModule":
                            return new SerialisedAction(UsageLogging.UsageLoggingWriteActionIds.Action);

                        case "VolumeLearningModule":
                            return new SerialisedAction(VolumeLearning.VolumeLearningWriteActionIds.Action);
                    }

                    return null;

                case "MdaModule":
                    return new SerialisedAction(MDA.MdaWriteActionIds.Action);

                case "Programs":
                    // The startup delay is written by the combined program action without a
                    // program index argument.
                    if (parts[1].Equals(StandardPropertyItemIds.StartupDelay_s))
                    {
                        return new SerialisedAction(WriteProgramAndStartupDelayActionIds.Action);
                    }

                    // AutoSwitchProgramIndex has a write action, but at this level of granularity it is treated as a
                    // script-only property only. Same for AutoSwitchProgramIsHidden
                    if (parts[1].Equals(StandardPropertyItemIds.AutoSwitchProgramIndex) 
                            || parts[1].Equals(StandardPropertyItemIds.AutoSwitchProgramIsHidden))
                    {
                        // Returning null means changing these properties adds no write action.
                        return null;
                    }

                    // The program write actions will write RAM and EEPROM when enabled
                    return new SerialisedAction(WriteProgramAndStartupDelayActionIds.Action,
                        new SerialisedPropertyItem(WriteProgramAndStartupDelayActionIds.ProgramIndexToWrite, parts[1]));
                // If the second segment is InjectAtInput, the input inject action is used.
                // Otherwise the second segment is an event name and the third segment chooses the
                // setting.
                case "VoicePromptsModule":
                    if (parts[1].Equals(VoicePrompts.VoicePromptsPropertyItemIds.InjectAtInput))
                    {
                        return new SerialisedAction(VoicePrompts.VoicePromptsWriteInputInjectActionIds.Action);
                    }

                    var eventName = parts[1];
                    // For "VoicePromptsModule.E.Volume_dB", this returns the set-volume action
                    // with EventNameToSetVolume = "E".
                    switch (parts[2])
                    {
                        case "Enabled":
                            return new SerialisedAction(VoicePrompts.VoicePromptsSetEnabledStateActionIds.Action,
                                    new SerialisedPropertyItem(VoicePrompts.VoicePromptsSetEnabledStateActionIds.EventNameToSetEnabledState, eventName));

                        case "Volume_dB":
                            return new SerialisedAction(VoicePrompts.VoicePromptsSetVolumeActionIds.Action,
                                    new SerialisedPropertyItem(VoicePrompts.VoicePromptsSetVolumeActionIds.EventNameToSetVolume, eventName));
                    }
                    // Any other voice prompt setting has no write action.
                    return null;
            }

            // An unknown top-level module falls through to null.
            return null;
        }
    }
}
