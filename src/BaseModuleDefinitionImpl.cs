/*
 * Supplies default answers for module definitions: consumed module numbers, required calibration
 * IDs and tags are all empty. Shared constants and empty collections let subclasses state that
 * they have no properties or actions, and subclasses override only what differs.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi
{
  internal abstract class BaseModuleDefinitionImpl : ModuleDefinition
  {
    protected const int DefaultVariantNumber = 0;
    protected const int DefaultMaxUpdateNumberSupported = 1; // firmware supports max UpdateNumber of 1 by default, unless product defines otherwise
    protected const int DefaultMinRevisionNumberSupported = 1; // firmware supports min ModuleRevisionNumber of 1 by default, unless product defines otherwise

    /// <summary>
    /// NoProperties is a null reference, not an empty group, so code that receives it gets null.
    /// </summary>
    protected static readonly PropertyGroup NoProperties = null;
    protected static readonly IEnumerable<EulearAction> NoActions = new EulearAction[] {};
    protected static readonly IEnumerable<int> NoCalibrationIdsRequired = new int[] { };
    protected static readonly IEnumerable<int> NoModulesConsumed = new int[] { };

    /// <summary>
    /// The firmwareInfo argument is ignored, and every call returns the same shared empty array.
    /// </summary>
    public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
    {
      return NoModulesConsumed;
    }

    public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
    {
      return NoCalibrationIdsRequired;
    }

    public override IEnumerable<string> GetTags()
    {
      return StandardTags.EmptyTags;
    }    
  }
}
