using System.Diagnostics.CodeAnalysis;

namespace TorreVik.Eulear.EulearApi.PropertyItems.Choices
{
  /// <summary>
  /// Fixed set of single-button modes. No instances can be created outside this class.
  /// </summary>
  public class DeviceConfigSingleButtonModeChoice : PredefinedChoice<DeviceConfigSingleButtonModeChoice>
  {
    public static readonly DeviceConfigSingleButtonModeChoice StepUpStepDown;
    public static readonly DeviceConfigSingleButtonModeChoice StepUp;
    public static readonly DeviceConfigSingleButtonModeChoice StepDown;

    /// <summary>
    /// This choice's constructor is private since we 
    /// don't want code outside this class to be able to add 
    /// new choices.
    /// </summary>
    [ExcludeFromCodeCoverage]
    private DeviceConfigSingleButtonModeChoice(string choiceIdentifier)
      : base(choiceIdentifier)
    {
    }

    static DeviceConfigSingleButtonModeChoice()
    {
      // Each identifier must be unique in this set, or building the collection below throws.
      StepUpStepDown = new DeviceConfigSingleButtonModeChoice("DeviceConfigSingleButtonMode.StepUpStepDown");
      StepUp = new DeviceConfigSingleButtonModeChoice("DeviceConfigSingleButtonMode.StepUp");
      StepDown = new DeviceConfigSingleButtonModeChoice("DeviceConfigSingleButtonMode.StepDown");

      // Array order defines Index, which here matches declaration order: StepUpStepDown is 0,
      // StepUp is 1 and StepDown is 2. Reordering changes every index.
      AllChoicesImpl = new ChoiceReadOnlyCollection<DeviceConfigSingleButtonModeChoice>(
        new[]
          {
            StepUpStepDown, 
            StepUp, 
            StepDown, 
          });
    }

    /// <summary>
    /// Returns a list of all defined modes.
    /// </summary>
    public static ChoiceReadOnlyCollection<DeviceConfigSingleButtonModeChoice> AllChoices
    {
      get { return AllChoicesImpl; }
    }
  }
}
