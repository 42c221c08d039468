/*
 * Writes one chosen program to RAM. The constructor requires a positive program limit. DoAction
 * turns the ProgramIndexToWrite property into program info bounded by that limit. It then submits
 * data for all program modules, with that program's group as the property to act on.
 */
using System;
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi
{
  internal class WriteProgramToRamAction : EulearAction
  {
    public WriteProgramToRamAction(int maxNumPrograms)
    {
      // Zero or a negative value throws ArgumentException, so MaxNumPrograms is always at least 1
      // afterwards.
      if (maxNumPrograms <= 0)
      {
        throw new ArgumentException("Max number of programs must be equal to or greater than 1");
      }
      MaxNumPrograms = maxNumPrograms;
    }

    public int MaxNumPrograms { get; private set; }
    
    public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
    {
      var info = eulearActionParams.CreateProgramInfo(
        PropertyItemIds.Framework.WriteProgramToRamActionIds.ProgramIndexToWrite, MaxNumPrograms);

      // The submission uses a copy of the params whose PropertyToActOn is the chosen program
      // group, not the caller's original property.
      eulearActionParams.CopyWithNewPropertyToActOn(info.ProgramGroup)
        .SubmitDataForAllProgramModules();

      return EmptyActionResult;
    }

    public override PropertyGroup CreateActionDefinition()
    {
      var propertyItems =
          new PropertyItem[]
              {new NumericPropertyItem(PropertyItemIds.Framework.WriteProgramToRamActionIds.ProgramIndexToWrite)};

      return new PropertyGroup(PropertyItemIds.Framework.WriteProgramToRamActionIds.Action, propertyItems);
    }

    public override IEnumerable<string> GetTags()
    {
      return StandardTags.EmptyTags;
    }

    public override bool IsPublic()
    {
      return true;
    }
  }
}
