/*
 * Reads the device's StartupDelay_s value, held under the Programs group, as a decimal. It passes
 * that value with the connection agent to the injected GlobalProgramDataWriter. The action is not
 * public. Its definition name is the one WriteProgramAndStartupDelayAction looks up in the action
 * store.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi
{
  internal class WriteStartupDelayAction : EulearAction
  {
    public WriteStartupDelayAction(GlobalProgramDataWriter globalProgramDataWriter)
    {
      GlobalProgramDataWriter = globalProgramDataWriter;
    }

    public GlobalProgramDataWriter GlobalProgramDataWriter { get; private set; }
    
    public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
    {
      // Both indexers must find their keys in DeviceToActOn.Properties before GetDecimal converts
      // the stored value.
      var startupDelay = eulearActionParams.DeviceToActOn.Properties[PropertyItemIds.Framework.StandardPropertyItemIds.Programs][PropertyItemIds.Framework.StandardPropertyItemIds.StartupDelay_s]
                                  .GetDecimal();

      GlobalProgramDataWriter.WriteGlobalProgramData(eulearActionParams.ConnectionAgent, startupDelay);

      return EmptyActionResult;
    }

    public override PropertyGroup CreateActionDefinition()
    {
      return new PropertyGroup(PropertyItemIds.Framework.WriteStartupDelayActionIds.Action);
    }

    public override IEnumerable<string> GetTags()
    {
      return StandardTags.EmptyTags;
    }

    public override bool IsPublic()
    {
      return false;
    }
  }
}
