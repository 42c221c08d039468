/*
 * Reads one program from the device into its slot in the property tree. It resolves the slot from
 * the ProgramIndexToRead parameter and loads the fitting through a FittingLoader. It then runs the
 * stored ReadFittingTable action and every AfterSetRecordDataAction against that program group.
 * Last, it copies the program's RAM history to its EEPROM history and marks the program enabled.
 * The fitting table pass sets record data, so it runs before the after-set actions.
 */
using System.Collections.Generic;
using System.Linq;

using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;

namespace TorreVik.Eulear.EulearApi
{
    class ReadProgramAction : EulearAction
    {
        public ReadProgramAction(FittingLoader fittingLoader, int maxNumberOfPrograms)
        {
            FittingLoader = fittingLoader;
            MaxNumberOfPrograms = maxNumberOfPrograms;
        }

        public FittingLoader FittingLoader { get; private set; }

        public int MaxNumberOfPrograms { get; private set; }


        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // The program index comes from the ProgramIndexToRead parameter, and
            // MaxNumberOfPrograms is passed along with it.
            var programInfo = eulearActionParams.CreateProgramInfo(ReadProgramActionIds.ProgramIndexToRead, MaxNumberOfPrograms);
            int programIndex = programInfo.Index;
            var programGroup = programInfo.ProgramGroup;

            FittingLoader.LoadFitting(programInfo, eulearActionParams);

            // Copies the params with the program group as PropertyToActOn, so the fitting table
            // and after-set actions write into this program's group rather than the original
            // target.
            EulearActionParams eulearActionsParamsWithProgramGroupToActOn = eulearActionParams.CopyWithNewPropertyToActOn(programGroup);
            ReadFittingTable(eulearActionsParamsWithProgramGroupToActOn);
            InvokeAfterSetRecordDataActions(eulearActionsParamsWithProgramGroupToActOn);

            // This step is reached only after the fitting load and both action passes succeed. An
            // exception earlier skips it and leaves the program's enabled flag untouched.
            eulearActionParams.CommandHistories.ProgramHistoryCopyRamToEepromFor(programIndex);

            programInfo.IsEnabled = true;

            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            // The definition declares a numeric ProgramIndexToRead item, which callers fill with
            // the index of the program to read.
            var numericIndexPlaceHolderPropertyItems = new PropertyItem[]
                {
                new NumericPropertyItem(ReadProgramActionIds.ProgramIndexToRead)
                };

            return new PropertyGroup(ReadProgramActionIds.Action, numericIndexPlaceHolderPropertyItems);
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }

        private void ReadFittingTable(EulearActionParams eulearActionParams)
        {
            // Throws a clear InvalidOperationException when the action store has no
            // ReadFittingTable action, before any lookup by name is tried.
            if (!eulearActionParams.ActionStore.ContainsEulearActionWithName(ReadFittingTableActionIds.Action))
            {
                throw new System.InvalidOperationException("Cannot Read Program without ReadFittingTable Action");
            }

            eulearActionParams.ActionStore.GetEulearActionByName(ReadFittingTableActionIds.Action).DoAction(eulearActionParams);
        }

        private void InvokeAfterSetRecordDataActions(EulearActionParams eulearActionParams)
        {
            // ToList takes a snapshot of the tagged actions before any of them runs. Each receives
            // the program-scoped params, and the items it returns are discarded.
            foreach (var action in eulearActionParams.ActionStore.GetEulearActionsWithTag(StandardTags.AfterSetRecordDataAction).ToList())
            {
                action.DoAction(eulearActionParams);
            }
        }
    }
}
