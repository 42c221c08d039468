/*
 * Reads the remote control's state with command 1615. Twenty words are fetched and unpacked by
 * Word20BitToBytes, and the first eight unpacked values are scaled into a fresh group of eight
 * numeric outputs that DoAction returns. Volume values use 4096 units per 6.02 dB, the inverse of
 * the program config volume words.
 */
namespace TorreVik.Eulear.EulearApi.Wolverine.RemoteControl
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PropertyItems.PropertyItemIds.RemoteControl;
    using PropertyItems;
    using Utilities;
    using Utilities.WordRepacker;

    internal class WolverineRemoteControlReadAction : EulearAction
    {
        private const int CommandIdRead = 1615;
        
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var words = eulearActionParams.ConnectionAgent.ReadData(commandId: CommandIdRead, numValues: 20).ToList();
            // Any reply other than exactly twenty words is rejected with ArgumentException before
            // unpacking.
            if (words.Count != 20)
            {
                throw new ArgumentException("Invalid data acquired");
            }

            var bytes = Word20BitToBytes.Unpack(words).ToList();
            var output = CreateOutputProperties();

            var currentProgramIndex = output[RemoteControlReadActionIds.Out.CurrentProgramIndex].AsNumeric();
            var currentVolume = output[RemoteControlReadActionIds.Out.CurrentVolume_dB].AsNumeric();
            var maxVolume = output[RemoteControlReadActionIds.Out.MaxVolume_dB].AsNumeric();
            var minVolume = output[RemoteControlReadActionIds.Out.MinVolume_dB].AsNumeric();
            var totalNumberOfPrograms = output[RemoteControlReadActionIds.Out.TotalNumberOfPrograms].AsNumeric();
            var validProgramsMask = output[RemoteControlReadActionIds.Out.ValidProgramsMask].AsNumeric();
            var batteryLevel = output[RemoteControlReadActionIds.Out.BatteryLevel_mV].AsNumeric();
            var volumeStepSize = output[RemoteControlReadActionIds.Out.VolumeStepSize_dB].AsNumeric();

            // The raw value is read as signed S19F0 and scaled. For example 8165 / 4096 * 6.02 is
            // about 12.0003 and is stored as 12 dB, while -8165 gives -12.
            currentVolume.Value = (int)(FixedPointType.S19F0.FixedPointToDecimal(bytes[0]) / 4096 * 6.02M).StandardRound();
            // Unlike the other volume fields, the step size is not passed through S19F0, so it is
            // taken as the raw unsigned value.
            volumeStepSize.Value = (int)((decimal)bytes[1] / 4096 * 6.02M).StandardRound();
            maxVolume.Value = (int)(FixedPointType.S19F0.FixedPointToDecimal(bytes[2]) / 4096 * 6.02M).StandardRound();
            minVolume.Value = (int)(FixedPointType.S19F0.FixedPointToDecimal(bytes[3]) / 4096 * 6.02M).StandardRound();
            totalNumberOfPrograms.Value = bytes[4];
            // The device reports a program number starting at 1, and subtracting 1 gives a
            // zero-based index. The clamp keeps a reported 0 at index 0 instead of -1.
            currentProgramIndex.Value = Math.Max((int)bytes[5] - 1, 0);
            var maskBits = (int)bytes[6];
            // The mask is passed through unchanged, one value per read.
            validProgramsMask.Value = maskBits;
            // The battery value is the raw reading times a fixed scale factor, then rounded.
            batteryLevel.Value = (bytes[7] * 2.9354207436399217221135029354M).StandardRound();

            return output;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(RemoteControlReadActionIds.Action);
        }

        public override bool IsPublic()
        {
            return true;
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        /// <summary>
        /// Each call builds new items, so results from separate reads share no state. DoAction
        /// returns this group itself as its item sequence.
        /// </summary>
        private static PropertyGroup CreateOutputProperties()
        {
            var outProperties = new[]
            {
                new NumericPropertyItem(RemoteControlReadActionIds.Out.CurrentProgramIndex),
                new NumericPropertyItem(RemoteControlReadActionIds.Out.CurrentVolume_dB),
                new NumericPropertyItem(RemoteControlReadActionIds.Out.MaxVolume_dB),
                new NumericPropertyItem(RemoteControlReadActionIds.Out.MinVolume_dB),
                new NumericPropertyItem(RemoteControlReadActionIds.Out.TotalNumberOfPrograms),
                new NumericPropertyItem(RemoteControlReadActionIds.Out.ValidProgramsMask),
                new NumericPropertyItem(RemoteControlReadActionIds.Out.BatteryLevel_mV),
                new NumericPropertyItem(RemoteControlReadActionIds.Out.VolumeStepSize_dB),
            };

            PropertyGroup results = new PropertyGroup("thisidisntusedaschildrenarereturnedasenumerasble", outProperties);
            return results;
        }
    }
}
