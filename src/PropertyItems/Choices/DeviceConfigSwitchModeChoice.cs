/*
 * Defines the five switch-mode choices as singletons created in the static constructor. It
 * registers them, in declaration order, as the list behind AllChoices, Index and lookup by
 * identifier.
 */
using System.Diagnostics.CodeAnalysis;

namespace TorreVik.Eulear.EulearApi.PropertyItems.Choices
{
  public class DeviceConfigSwitchModeChoice : PredefinedChoice<DeviceConfigSwitchModeChoice>
  {
    public static readonly DeviceConfigSwitchModeChoice OneMomentaryButton;
    public static readonly DeviceConfigSwitchModeChoice OneStaticSwitch;
    public static readonly DeviceConfigSwitchModeChoice MomentaryButtonAndJumpSwitch;
    public static readonly DeviceConfigSwitchModeChoice StaticSwitchAndJumpSwitch;
    public static readonly DeviceConfigSwitchModeChoice TwoStaticSwitches;

    /// <summary>
    /// This choice's constructor is private since we 
    /// don't want code outside this class to be able to add 
    /// new choices.
    /// </summary>
    [ExcludeFromCodeCoverage]
    private DeviceConfigSwitchModeChoice(string choiceIdentifier)
      : base(choiceIdentifier)
    {
    }

    /// <summary>
    /// Runs before any static member of this class is first used, so every field and AllChoicesImpl
    /// are set before callers can reach them. Each closed PredefinedChoice&lt;T&gt; has its own
    /// AllChoicesImpl, so this list is not shared with other choice types.
    /// </summary>
    static DeviceConfigSwitchModeChoice()
    {
      OneMomentaryButton = new DeviceConfigSwitchModeChoice("DeviceConfigSwitchMode.OneMomentaryButton");
      OneStaticSwitch = new DeviceConfigSwitchModeChoice("DeviceConfigSwitchMode.OneStaticSwitch");
      MomentaryButtonAndJumpSwitch = new DeviceConfigSwitchModeChoice("DeviceConfigSwitchMode.MomentaryButtonAndJumpSwitch");
      StaticSwitchAndJumpSwitch = new DeviceConfigSwitchModeChoice("DeviceConfigSwitchMode.StaticSwitchAndJumpSwitch");
      TwoStaticSwitches = new DeviceConfigSwitchModeChoice("DeviceConfigSwitchMode.TwoStaticSwitches");

      // List order fixes Index: OneMomentaryButton is 0 and TwoStaticSwitches is 4. Identifiers
      // must be unique, because the collection builds a dictionary from them.
      AllChoicesImpl = new ChoiceReadOnlyCollection<DeviceConfigSwitchModeChoice>(
        new[]
          {
            OneMomentaryButton, 
            OneStaticSwitch, 
            MomentaryButtonAndJumpSwitch, 
            StaticSwitchAndJumpSwitch, 
            TwoStaticSwitches, 
          });
    }

    /// <summary>
    /// Returns a list of all defined modes.
    /// </summary>
    public static ChoiceReadOnlyCollection<DeviceConfigSwitchModeChoice> AllChoices
    {
      get { return AllChoicesImpl; }
    }
  }
}
