/*
 * Stores and restores a program's four config values (beep level, beep frequency, minimum and
 * maximum volume) as fitting table record 7. GetFittingTableItem truncates each value to an
 * integer and keeps its low 16 bits. SetFromFittingTable reads the first record with ID 7 back
 * into the same properties.
 */
namespace TorreVik.Eulear.EulearApi.Wolverine.ProgramConfig
{
    using System.Collections.Generic;
    using System.Linq;
    using PropertyItems;
    using PropertyItems.PropertyItemIds.Framework;
    using Utilities;

    internal class WolverineProgramConfigRecordDataAction : RecordDataAction
    {
        private const int WolverineProgramConfigRecordId = 7;

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(ProgramConfigRecordDataActionIds.Action);
        }

        public override FittingTableItem GetFittingTableItem(PropertyItem program)
        {
            var programConfig = program[ProgramConfigPropertyItemIds.ProgramConfigModule];
            int beepLevel      = (int)programConfig[ProgramConfigPropertyItemIds.BeepLevel_dB].GetDecimal();
            int beepFrequency  = (int)programConfig[ProgramConfigPropertyItemIds.BeepFrequency_Hz].GetDecimal();
            int volumeMin      = (int)programConfig[ProgramConfigPropertyItemIds.VolumeMin_dB].GetDecimal();
            int volumeMax      = (int)programConfig[ProgramConfigPropertyItemIds.VolumeMax_dB].GetDecimal();

            // Masking keeps a negative volume as its 16-bit two's-complement pattern, so -48
            // becomes 65488. Beep level and frequency are positive within the submit ranges and
            // pass through unchanged.
            int[] recordData = new[] { beepLevel & 0xFFFF, beepFrequency & 0xFFFF, volumeMin & 0xFFFF, volumeMax & 0xFFFF };

            return new FittingTableItem(WolverineProgramConfigRecordId, recordData);
        }

        public override void SetFromFittingTable(IEnumerable<FittingTableItem> fittingTableItems, PropertyItem program)
        {
            var programConfigRecord = fittingTableItems.FirstOrDefault(x => x.RecordId == WolverineProgramConfigRecordId);
            // Without record 7, the program's values are left as they were.
            if (programConfigRecord == null)
            {
                return;
            }

            // Assumes at least four entries, in the order written by GetFittingTableItem.
            var recordData = programConfigRecord.RecordData.ToArray();
            var programConfig  = program[ProgramConfigPropertyItemIds.ProgramConfigModule];
            var beepLevel      = programConfig[ProgramConfigPropertyItemIds.BeepLevel_dB];
            var beepFrequency  = programConfig[ProgramConfigPropertyItemIds.BeepFrequency_Hz];
            var volumeMin      = programConfig[ProgramConfigPropertyItemIds.VolumeMin_dB];
            var volumeMax      = programConfig[ProgramConfigPropertyItemIds.VolumeMax_dB];

            // Only the volumes go through this signed type, since only they can have been negative
            // when masked. Level and frequency are set from the raw words.
            var fixedPointType = new FixedPointType(true, 15, 0);

            beepLevel.SetDecimal(recordData[0]);
            beepFrequency.SetDecimal(recordData[1]);
            volumeMin.SetDecimal(fixedPointType.FixedPointToDecimal(recordData[2]));
            volumeMax.SetDecimal(fixedPointType.FixedPointToDecimal(recordData[3]));
        }
    }
}
