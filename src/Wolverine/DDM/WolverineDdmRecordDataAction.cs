/*
 * Saves the DDM program settings into fitting-table record 18 as seven integers and restores them
 * from it. GetFittingTableItem packs the values only when the program's input module choice is
 * DDM; otherwise it still emits record 18 with null data. SetFromFittingTable takes the first
 * record 18, writes its seven values back by position, then switches the input module to DDM. The
 * writing and reading orders must therefore stay in step.
 */
namespace TorreVik.Eulear.EulearApi.Wolverine.DDM
{
    using TorreVik.Eulear.EulearApi.PropertyItems;
    using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
    using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.DDM;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class WolverineDdmRecordDataAction : RecordDataAction
    {
        private const int WolverineDdmRecordId = 18;

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(DdmRecordDataActionIds.Action);
        }

        public override FittingTableItem GetFittingTableItem(PropertyItem program)
        {
            string modeId = program[PropertyItems.PropertyItemIds.Framework.StandardPropertyItemIds.InputModule].AsChoice().Value.ChoiceIdentifier;

            // Stays null when another input module is selected; SetFromFittingTable ignores such a
            // record and leaves the program as it is.
            IEnumerable<int> recordData = null;

            if (modeId == DdmPropertyItemIds.DdmModule)
            {
                PropertyItem ddmProgram = program[DdmPropertyItemIds.DdmModule];
                // The int casts drop any fraction toward zero, so 12.7 is stored as 12.
                int compensatingFilterCutoffFrequency_Hz = (int)ddmProgram[DdmPropertyItemIds.CompensatingFilterCutoffFrequency_Hz].GetDecimal();
                int adaptionFilterTimeConstant_ms = (int)ddmProgram[DdmPropertyItemIds.AdaptionFilterTimeConstant_ms].GetDecimal();
                int omniThreshold_dBSPL = (int)ddmProgram[DdmPropertyItemIds.OmniThreshold_dBSPL].GetDecimal();
                int openEarModeCutoffFrequency_Hz = (int)ddmProgram[DdmPropertyItemIds.OpenEarModeCutoffFrequency_Hz].GetDecimal();
                bool openEarModeEnabled = ddmProgram[DdmPropertyItemIds.OpenEarModeEnabled].AsBool();
                // The mode is reduced to one flag: 1 for AdaptiveDirectionalMic and 0 for anything
                // else, and a 0 is restored as FixedDirectionalMic.
                DdmModeChoice ddmModeChoice = (DdmModeChoice)ddmProgram[DdmPropertyItemIds.DdmMode].AsChoice().Value;
                // Only the pattern's Index is stored; restoring reads
                // PolarPatternChoice.AllChoices at that index, so the two must agree.
                int polarPatternChoiceIndex = ((PolarPatternChoice)ddmProgram[DdmPropertyItemIds.FixedPolarPattern].AsChoice().Value).Index;

                // Positions 0 to 6 are read back by the same positions in
                // SetDdmPropertyValuesFromRecordData.
                recordData = new int[]
                {
                    compensatingFilterCutoffFrequency_Hz,
                    adaptionFilterTimeConstant_ms,
                    omniThreshold_dBSPL,
                    openEarModeCutoffFrequency_Hz,
                    openEarModeEnabled ? 1 : 0,
                    ddmModeChoice.Equals(DdmModeChoice.AdaptiveDirectionalMic) ? 1 : 0,
                    polarPatternChoiceIndex,
                };
            }

            return new FittingTableItem(WolverineDdmRecordId, recordData);
        }

        public override void SetFromFittingTable(IEnumerable<FittingTableItem> fittingTableItems, PropertyItem program)
        {
            // If several records carry id 18, only the first is used.
            FittingTableItem ddmFitTableItem = fittingTableItems.FirstOrDefault(x => x.RecordId == WolverineDdmRecordId);

            if (ddmFitTableItem == null || ddmFitTableItem.RecordData == null)
            {
                return;
            }

            // Values are written before the input module is switched, so if the DDM choice is
            // missing, the exception comes after the DDM values have already changed.
            SetDdmPropertyValuesFromRecordData(program, ddmFitTableItem.RecordData);
            SetInputModuleChoiceToDdm(program);
        }

        private static void SetDdmPropertyValuesFromRecordData(PropertyItem program, IEnumerable<int> recordData)
        {
            // The array must hold at least seven entries, or the indexing below throws
            // IndexOutOfRangeException.
            int[] recordDataArray = recordData.ToArray();

            PropertyItem ddmProgram = program[DdmPropertyItemIds.DdmModule];
            NumericPropertyItem compensatingFilterCutoffFrequency_Hz = ddmProgram[DdmPropertyItemIds.CompensatingFilterCutoffFrequency_Hz].AsNumeric();
            NumericPropertyItem adaptionFilterTimeConstant_ms = ddmProgram[DdmPropertyItemIds.AdaptionFilterTimeConstant_ms].AsNumeric();
            NumericPropertyItem omniThreshold_dBSPL = ddmProgram[DdmPropertyItemIds.OmniThreshold_dBSPL].AsNumeric();
            NumericPropertyItem openEarModeCutoffFrequency_Hz = ddmProgram[DdmPropertyItemIds.OpenEarModeCutoffFrequency_Hz].AsNumeric();
            ChoicePropertyItem openEarModeEnabled = ddmProgram[DdmPropertyItemIds.OpenEarModeEnabled].AsChoice();
            ChoicePropertyItem ddmMode = ddmProgram[DdmPropertyItemIds.DdmMode].AsChoice();
            ChoicePropertyItem fixedPolarPattern = ddmProgram[DdmPropertyItemIds.FixedPolarPattern].AsChoice();

            compensatingFilterCutoffFrequency_Hz.SetDecimal(recordDataArray[0]);
            adaptionFilterTimeConstant_ms.SetDecimal(recordDataArray[1]);
            omniThreshold_dBSPL.SetDecimal(recordDataArray[2]);
            openEarModeCutoffFrequency_Hz.SetDecimal(recordDataArray[3]);
            // Any non-zero value counts as enabled.
            openEarModeEnabled.SetBool(recordDataArray[4] != 0);
            DdmModeChoice ddmModeChoice = recordDataArray[5] != 0 ? DdmModeChoice.AdaptiveDirectionalMic : DdmModeChoice.FixedDirectionalMic;
            ddmMode.Value = ddmModeChoice;
            fixedPolarPattern.Value = PolarPatternChoice.AllChoices[recordDataArray[6]];
        }

        private static void SetInputModuleChoiceToDdm(PropertyItem program)
        {
            ChoicePropertyItem inputModuleProgram = program[PropertyItems.PropertyItemIds.Framework.StandardPropertyItemIds.InputModule].AsChoice();
            Choice ddmChoice = inputModuleProgram.Choices.FirstOrDefault(x => x.ChoiceIdentifier.Equals(DdmPropertyItemIds.DdmModule));

            // Throws rather than leaving the input module on another choice when DDM is not among
            // its choices.
            if (ddmChoice == null)
            {
                throw new InvalidOperationException("Could not set InputModule from FittingTable. InputModule does not contain choice for " + DdmPropertyItemIds.DdmModule);
            }

            inputModuleProgram.Value = ddmChoice;
        }
    }
}
