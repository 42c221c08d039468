using System;
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi
{
    /// <summary>
    /// Eulear action equivalent to WriteProgram but that does not allow writing to ram if the program has been cleared.
    /// In other terms this program will not allow writing to a program with the device defaults. 
    /// This is mainly used in WriteProgram (Module) but it has been made a standard action to make it easier to write tests.
    /// 
    /// Given that this program changes programs in the fitting, we must be careful to only act on this program when the fitting history is in
    /// a valid state.
    /// 
    /// WriteProgram should not act on programs marked as disabled (but it should try and save).
    /// </summary>
    internal class RestrictedWriteProgramAction : EulearAction
    {
        public RestrictedWriteProgramAction(
            FittingSaver fittingSaver,
            FittingLoader fittingLoader,
            int maxNumberOfPrograms)
        {
            this.FittingSaver = fittingSaver;
            this.FittingLoader = fittingLoader;
            this.MaxNumberOfPrograms = maxNumberOfPrograms;
        }

        public FittingSaver FittingSaver { get; private set; }

        public FittingLoader FittingLoader { get; private set; }

        public int MaxNumberOfPrograms { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var programInfo = eulearActionParams.CreateProgramInfo(
                PropertyItemIds.Framework.RestrictedWriteProgramActionIds.ProgramIndexToWrite,
                this.MaxNumberOfPrograms);

            // Runs before the enabled check, so a disabled autoswitch program throws here and is
            // not saved either.
            programInfo.ThrowIfProgramIsAutoswitchAndDisabled();

            // Disabled programs skip the RAM load, module submission and fitting-table write, but
            // still fall through to the save below.
            if (programInfo.IsEnabled)
            {
                var newParams = eulearActionParams.CopyWithNewPropertyToActOn(programInfo.ProgramGroup);
                
                // Order matters: the fitting is loaded first, then module data is submitted and
                // the merged fitting table written; if the load throws, nothing is sent to the
                // device and nothing is saved.
                LoadFittingToRamOrThrowIfFittingIsCleared(programInfo, newParams);

                newParams.SubmitDataForAllProgramModules();

                WriteFittingTable(newParams);
            }

            // Even disabled programs should end up saved (for instance if you want to save a program via FittingDownloader without writing it to Ram)
            this.FittingSaver.SaveFitting(programInfo, eulearActionParams);

            return EulearAction.EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            var properties = new PropertyItem[]
            {
                new NumericPropertyItem(PropertyItemIds.Framework.RestrictedWriteProgramActionIds.ProgramIndexToWrite)
            };

            var actionDefinition = new PropertyGroup(PropertyItemIds.Framework.RestrictedWriteProgramActionIds.Action, properties);
            return actionDefinition;
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }

        /// <summary>
        /// Writes the fitting table by running the WriteMergedFittingTable action.
        /// </summary>
        private static void WriteFittingTable(EulearActionParams eulearActionParams)
        {
            // Checked explicitly so a missing action fails with a message naming the
            // WriteMergedFittingTable action.
            if (!eulearActionParams.ActionStore.ContainsEulearActionWithName(PropertyItemIds.Framework.WriteMergedFittingTableActionIds.Action))
            {
                throw new InvalidOperationException("Cannot Write Program without WriteMergedFittingTable Action");
            }

            var action = eulearActionParams.ActionStore.GetEulearActionByName(PropertyItemIds.Framework.WriteMergedFittingTableActionIds.Action);
            action.DoAction(eulearActionParams);
        }

        /// <summary>
        /// Loads the fitting into RAM. If the program has been cleared, writing to RAM is not allowed
        /// and an <see cref="InvalidOperationException"/> is thrown.
        /// </summary>
        private void LoadFittingToRamOrThrowIfFittingIsCleared(ProgramInfo programInfo, EulearActionParams eulearActionParams)
        {
            try
            {
                this.FittingLoader.LoadFitting(programInfo, eulearActionParams);
            }
            catch (InvalidOperationException inve) 
            {
                throw new InvalidOperationException("Cannot write to cleared program in restricted mode", inve);
            }
        }
    }
}
