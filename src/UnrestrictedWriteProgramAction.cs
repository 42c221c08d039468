/*
 * Public action that writes one program, chosen by a numeric index parameter, and then saves the
 * fitting. For an enabled program it scopes the action parameters to that program's group, submits
 * data for all program modules and then runs the WriteFittingTable action taken from the action
 * store. A disabled program skips those steps but is still saved.
 */
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;
using System;
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi
{
    internal class UnrestrictedWriteProgramAction : EulearAction
    {
        public UnrestrictedWriteProgramAction(FittingSaver fittingSaver, int maxNumberOfPrograms)
        {
            FittingSaver = fittingSaver;
            MaxNumberOfPrograms = maxNumberOfPrograms;
        }

        public FittingSaver FittingSaver { get; private set; }

        public int MaxNumberOfPrograms { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // The program is picked by the ProgramIndexToWrite parameter, with MaxNumberOfPrograms
            // passed along to CreateProgramInfo.
            var programInfo = eulearActionParams.CreateProgramInfo(UnrestrictedWriteProgramActionIds.ProgramIndexToWrite, MaxNumberOfPrograms);
            // This runs before anything is submitted, written or saved.
            programInfo.ThrowIfProgramIsAutoswitchAndDisabled();
            if (programInfo.IsEnabled)
            {
                // Module submission and the fitting table write both act on the program's own
                // group, not on the original property.
                var programSpecificParameterParams = eulearActionParams.CopyWithNewPropertyToActOn(programInfo.ProgramGroup);
                EulearActionParamsExtensions.SubmitDataForAllProgramModules(programSpecificParameterParams);
                // Module data is submitted before the fitting table is written.
                WriteFittingTable(programSpecificParameterParams);
            }

            // This runs for disabled programs too.
            this.FittingSaver.SaveFitting(programInfo, eulearActionParams);
            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            var properties = new PropertyItem[]
            {
                new NumericPropertyItem(UnrestrictedWriteProgramActionIds.ProgramIndexToWrite)
            };

            return new PropertyGroup(UnrestrictedWriteProgramActionIds.Action, properties);
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }

        private static void WriteFittingTable(EulearActionParams eulearActionParams)
        {
            // Throws InvalidOperationException if the store has no WriteFittingTable action; by
            // that point module data has already been submitted.
            if (!eulearActionParams.ActionStore.ContainsEulearActionWithName(WriteFittingTableActionIds.Action))
            {
                throw new InvalidOperationException(string.Format("Cannot Write Program without WriteFittingTable Action"));
            }

            var writeFittingTable = eulearActionParams.ActionStore.GetEulearActionByName(WriteFittingTableActionIds.Action);
            // The nested action's result is discarded.
            writeFittingTable.DoAction(eulearActionParams);
        }
    }
}
