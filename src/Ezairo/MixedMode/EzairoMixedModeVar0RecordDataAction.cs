/*
 * Stores and restores mixed-mode settings as fitting table record 0x17. GetFittingTableItem packs
 * the mic input scale and mode into one word, but only when the input module choice is mixed mode.
 * Otherwise it emits the record with null data. SetFromFittingTable takes the first item with that
 * record id, decodes it, writes both properties, and then switches the input module choice to
 * mixed mode. A table without the record leaves the program unchanged.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.MixedMode
{
    using System.Collections.Generic;
    using System.Linq;

    using PropertyItems;
    using PropertyItems.Choices;

    using static PropertyItems.PropertyItemIds.Framework.StandardPropertyItemIds;
    using static PropertyItems.PropertyItemIds.MixedMode.MixedModePropertyItemIds;
    using static PropertyItems.PropertyItemIds.MixedMode.MixedModeRecordDataActionIds;

    /// <summary>
    /// Mixed mode record data action.
    /// </summary>
    internal class EzairoMixedModeVar0RecordDataAction : RecordDataAction
    {
        private const int EzairoMixedModeVar0RecordId = 0x17;

        /// <inheritdoc />
        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(Action);
        }

        /// <inheritdoc />
        public override FittingTableItem GetFittingTableItem(PropertyItem program)
        {
            // Record data stays null when the input module is not mixed mode, and the item is
            // built with it as is.
            IEnumerable<int> recordData = null;
            if (program[InputModule].AsChoice().Value.ChoiceIdentifier == MixedModeModule)
            {
                var mixedModule = program[MixedModeModule];
                // The decimal scale is truncated toward zero by the int cast, so -6.5 becomes -6.
                var micInputScale = (int)mixedModule[MicInputScale_dB].GetDecimal();
                var fitMode = mixedModule[MixedMode].AsChoice().Value.Equals(MixedModeChoice.FrontAndDai) ? 1 : 0; 
                // The low byte is the scale offset by +50, and bit 8 is 1 for FrontAndDai, 0
                // otherwise. For example, -6 dB with FrontAndDai gives 44 | 256 = 300.
                var firstByte = micInputScale + 50;
                var secondByte = fitMode << 8;
                var firstWord = firstByte | secondByte;
                recordData = new [] { firstWord }; // only a single word is used in this version
            }

            return new FittingTableItem(EzairoMixedModeVar0RecordId, recordData);
        }

        /// <inheritdoc />
        public override void SetFromFittingTable(
            IEnumerable<FittingTableItem> fittingTableItems,
            PropertyItem program)
        {
            // Only the first item with the record id is used, and any later duplicates are
            // ignored.
            var mixedModeItem = fittingTableItems
                .FirstOrDefault(x => x.RecordId == EzairoMixedModeVar0RecordId);
            if (mixedModeItem == null)
            {
                return; 
            }

            UpdatePropertiesFromRecordData(mixedModeItem.RecordData, program);
        }

        private static void UpdatePropertiesFromRecordData(IEnumerable<int> recordData,PropertyItem program)
        {
            // Decoding reverses the packing: 300 gives low byte 44, so -6 dB, and upper bits 1, so
            // FrontAndDai. Any nonzero upper byte maps to FrontAndDai. First() throws if the
            // record data is empty.
            int firstWord = recordData.First();
            int inputLevel = (firstWord & 0x00ff) - 50;
            MixedModeChoice fitMode = ((firstWord & 0xff00) >> 8) == 0 
                              ? MixedModeChoice.FrontAndTelecoil 
                              : MixedModeChoice.FrontAndDai;

            var mixedModule = program[MixedModeModule];
            PropertyItem micInputScale = mixedModule[MicInputScale_dB];
            PropertyItem mixedMode = mixedModule[MixedMode];

            micInputScale.SetDecimal(inputLevel);
            mixedMode.SetByChoice(fitMode);

            // The input module is switched after the properties are written, so loading the record
            // selects mixed mode.
            SetInputModuleChoiceToMixedMode(program);
        }

        private static void SetInputModuleChoiceToMixedMode(PropertyItem program)
        {
            var inputModuleProperty = program[InputModule].AsChoice();
            // The choice is matched by identifier among the choices the property offers. It throws
            // if mixed mode is not one of them.
            var mixedModuleChoice = inputModuleProperty.Choices
                .FirstOrDefault(x => x.ChoiceIdentifier.Equals(MixedModeModule));
            if (mixedModuleChoice == null)
            {
                throw new System.InvalidOperationException(
                    "Could not set InputModule from FittingTable. "
                    + $"InputModule does not contain choice for {MixedModeModule}");
            }

            inputModuleProperty.Value = mixedModuleChoice;
        }
    }
}
