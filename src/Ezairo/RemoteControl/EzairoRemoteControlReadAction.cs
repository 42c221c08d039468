/*
 * Reads the remote control's current state in one five-word read and returns it as new numeric
 * properties. The device's own properties are not changed. Words 0, 2 and 3 are raw volume values:
 * current, maximum and minimum. Each one is converted as S23F0, divided by 0x10000, scaled by
 * DecibelGainToLogBase2 and rounded to a whole number. Word 1 is copied as the program index. Word
 * 4 gives the mask of valid programs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.RemoteControl
{
    using PropertyItems;
    using PropertyItems.PropertyItemIds.RemoteControl;

    internal class EzairoRemoteControlReadAction : EulearAction
    {
        /// <summary>
        /// The read id differs from the request write id (0x800362).
        /// </summary>
        private const int CommandIdRead = 0x801362;

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var readValues = eulearActionParams.ConnectionAgent.ReadData(CommandIdRead, 5).ToList();

            // The action needs all five words. A short or long reply throws before any property is
            // filled in.
            if (readValues.Count != 5)
            {
                throw new ArgumentException("Invalid data acquired");
            }

            // A new group is built on each call. The locals below are looked up from this group,
            // and the returned group is the one filled in through them.
            var outputProperties = CreateOutputProperties();
            var currentProgramIndex = outputProperties[RemoteControlReadActionIds.Out.CurrentProgramIndex].AsNumeric();
            var currentVolume = outputProperties[RemoteControlReadActionIds.Out.CurrentVolume_dB].AsNumeric();
            var maxVolume = outputProperties[RemoteControlReadActionIds.Out.MaxVolume_dB].AsNumeric();
            var minVolume = outputProperties[RemoteControlReadActionIds.Out.MinVolume_dB].AsNumeric();
            var programMask = outputProperties[RemoteControlReadActionIds.Out.ValidProgramsMask].AsNumeric();
            // Equal to 65536. The raw volume words are divided by this before the decibel scaling.
            const int firmwareResolution = 0x10000;

            // Example: if FixedPointToDecimal gives 196608, dividing by 0x10000 gives 3. That is
            // multiplied by DecibelGainToLogBase2 and rounded to zero decimals before the cast to
            // int.
            currentVolume.Value = (int)CommonMath.StandardRound((FixedPointType.S23F0.FixedPointToDecimal(readValues[0]) / firmwareResolution) * StandardConstants.DecibelGainToLogBase2, 0);
            // The program index is taken as is, with no scaling.
            currentProgramIndex.Value = (int)readValues[1];
            maxVolume.Value = (int)CommonMath.StandardRound((FixedPointType.S23F0.FixedPointToDecimal(readValues[2]) / firmwareResolution) * StandardConstants.DecibelGainToLogBase2, 0);
            minVolume.Value = (int)CommonMath.StandardRound((FixedPointType.S23F0.FixedPointToDecimal(readValues[3]) / firmwareResolution) * StandardConstants.DecibelGainToLogBase2, 0);
            // The byte cast keeps only the low eight bits of the word, so the mask holds eight
            // program flags at most.
            var firmwareMask = (byte)readValues[4];
            programMask.Value = firmwareMask;
            return outputProperties;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(RemoteControlReadActionIds.Action);
        }

        private static PropertyGroup CreateOutputProperties()
        {
            var propertiesToBeReturned = new[]
                                         {
                                             new NumericPropertyItem(RemoteControlReadActionIds.Out.CurrentProgramIndex),
                                             new NumericPropertyItem(RemoteControlReadActionIds.Out.CurrentVolume_dB),
                                             new NumericPropertyItem(RemoteControlReadActionIds.Out.MaxVolume_dB),
                                             new NumericPropertyItem(RemoteControlReadActionIds.Out.MinVolume_dB),
                                             new NumericPropertyItem(RemoteControlReadActionIds.Out.ValidProgramsMask),
                                         };
            // Only the children are used, because the group is returned as the action's
            // IEnumerable of PropertyItem.
            var outputProperties = new PropertyGroup("thisidisntusedaschildrenarereturnedasenumerasble", propertiesToBeReturned);
            return outputProperties;
        }

        public override bool IsPublic()
        {
            return true;
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }
    }
}
