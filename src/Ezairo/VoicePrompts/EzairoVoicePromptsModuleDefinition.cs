/*
 * Declares the voice prompts module only when the firmware reports module 54, variant 1, with a
 * version that passes IsWithin(3, 2). When that check fails, every override returns the shared
 * empty results. One static EzairoVoicePromptsEventsInfo is built from a fixed table of fourteen
 * event names and shared by the property tree and by seven of the nine actions, so event ids agree
 * everywhere. CreateProperties builds the per-event groups and then seeds each event's volume.
 * CreateActions hands out fresh action objects that talk to the device.
 */
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts;
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi.Ezairo.VoicePrompts
{
    internal class EzairoVoicePromptsModuleDefinition : BaseModuleDefinitionImpl
    {
        private const int EzairoVoicePromptsModuleNumber = 54;

        /// <summary>
        /// Maps each event name to the id used on the device. The readers test bit (1 &lt;&lt; id)
        /// of the written-events mask, so ids here run 0 to 13 and must stay unique and below 32 to
        /// land on distinct bits. Keys must also be distinct, because a repeated key makes the
        /// collection initializer throw and the type then fails to initialize.
        /// </summary>
        private static readonly Dictionary<string, int> EventNameToIdMap = new Dictionary<string, int>
        {
            { VoicePromptsPropertyItemIds.LowBatteryWarning, 0 },
            { VoicePromptsPropertyItemIds.Program(0), 1 },
            { VoicePromptsPropertyItemIds.Program(1), 2 },
            { VoicePromptsPropertyItemIds.Program(2), 3 },
            { VoicePromptsPropertyItemIds.Program(3), 4 },
            { VoicePromptsPropertyItemIds.Program(4), 5 },
            { VoicePromptsPropertyItemIds.Program(5), 6 },
            { VoicePromptsPropertyItemIds.Program(6), 7 },
            { VoicePromptsPropertyItemIds.Program(7), 8 },
            { VoicePromptsPropertyItemIds.Custom(0), 9 },
            { VoicePromptsPropertyItemIds.Custom(1), 10 },
            { VoicePromptsPropertyItemIds.Custom(2), 11 },
            { VoicePromptsPropertyItemIds.Custom(3), 12 },
            { VoicePromptsPropertyItemIds.Custom(4), 13 }
        };
        /// <summary>
        /// Created once and passed to each event-based action constructor, so property names and
        /// choice lists all come from the same table.
        /// </summary>
        private static readonly EzairoVoicePromptsEventsInfo EventsInfo = new EzairoVoicePromptsEventsInfo(EventNameToIdMap);

        private const int Variant1Number = 1;

        /// <inheritdoc />
        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            // The module number is claimed only when the support check passes; otherwise nothing
            // is consumed.
            return IsVoicePromptsSupported(firmwareInfo) ? new[] { EzairoVoicePromptsModuleNumber } : BaseModuleDefinitionImpl.NoModulesConsumed;
        }

        /// <inheritdoc />
        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            if (!IsVoicePromptsSupported(moduleDefinitionParams.FirmwareInfo))
            {
                return BaseModuleDefinitionImpl.NoProperties;
            }

            var properties = EventsInfo.CreateModulePropertyItems();
            // Defaults are applied after the tree is built because SetDefaultVolume indexes into
            // the per-event groups that CreateItems produces.
            SetDefaultVolume(properties);

            return properties;
        }

        /// <inheritdoc />
        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            // A new set of action objects is built on each call, and the two input-inject actions
            // take no EventsInfo.
            return IsVoicePromptsSupported(moduleDefinitionParams.FirmwareInfo)
                ? new EulearAction[]
                {
                    new EzairoVoicePromptsVar1ReadInputInjectAction(),
                    new EzairoVoicePromptsVar1WriteInputInjectAction(),
                    new EzairoVoicePromptsVar1GetInfoAction(EventsInfo),
                    new EzairoVoicePromptsVar1ReadHeaderAction(EventsInfo),
                    new EzairoVoicePromptsVar1SetEnabledStateAction(EventsInfo),
                    new EzairoVoicePromptsVar1SetVolumeAction(EventsInfo),
                    new EzairoVoicePromptsVar1WriteAction(EventsInfo),
                    new EzairoVoicePromptsVar1ClearAction(EventsInfo),
                    new EzairoVoicePromptsVar1PlayAction(EventsInfo)
                }
                : BaseModuleDefinitionImpl.NoActions;
        }

        /// <inheritdoc />
        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            return BaseModuleDefinitionImpl.NoCalibrationIdsRequired;
        }

        /// <inheritdoc />
        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.TopLevelModule };
        }

        private static void SetDefaultVolume(PropertyItem voicePromptsModule)
        {
            // Event-level volume
            foreach (var eventName in EventsInfo.EventNames)
            {
                // Every event starts at -10 in Volume_dB; the set-volume action later truncates
                // this value to an integer and packs it into header word 0.
                voicePromptsModule[eventName][VoicePromptsPropertyItemIds.Volume_dB].SetDecimal(-10);
            }
        }

        private static bool IsVoicePromptsSupported(FirmwareInfo firmwareInfo)
        {
            var voicePromptsModuleInfo = firmwareInfo.GetModuleInfoIfExistsFor(EzairoVoicePromptsModuleNumber, Variant1Number);

            // A missing module info entry means unsupported, and the null test must come first so
            // ModuleVersion is never read from null.
            return (voicePromptsModuleInfo != null) && voicePromptsModuleInfo.ModuleVersion.IsWithin(3, 2);
        }
    }
}
