/*
 * Defines five volume-control-mode choices as singletons built in the static constructor. It lists
 * them, in declaration order, as AllChoices, so Index and identifier lookup cover exactly these
 * five.
 */
using System.Diagnostics.CodeAnalysis;

namespace TorreVik.Eulear.EulearApi.PropertyItems.Choices
{
  public class DeviceConfigVolumeControlModeChoice : PredefinedChoice<DeviceConfigVolumeControlModeChoice>
  {
    public static readonly DeviceConfigVolumeControlModeChoice Analog;
    public static readonly DeviceConfigVolumeControlModeChoice DigitalLsadOnPush;
    public static readonly DeviceConfigVolumeControlModeChoice DigitalGpioOnPush;
    public static readonly DeviceConfigVolumeControlModeChoice DigitalGpioOnRelease;
    public static readonly DeviceConfigVolumeControlModeChoice DigitalLsadOnRelease;

    /// <summary>
    /// This choice's constructor is private since we 
    /// don't want code outside this class to be able to add 
    /// new choices.
    /// </summary>
    [ExcludeFromCodeCoverage]
    private DeviceConfigVolumeControlModeChoice(string choiceIdentifier)
      : base(choiceIdentifier)
    {
    }

    /// <summary>
    /// The constructor is private and is called only here, so these five are the only instances of
    /// the type.
    /// </summary>
    static DeviceConfigVolumeControlModeChoice()
    {
      Analog = new DeviceConfigVolumeControlModeChoice("DeviceConfigVolumeControlMode.Analog");
      DigitalLsadOnPush = new DeviceConfigVolumeControlModeChoice("DeviceConfigVolumeControlMode.DigitalLsadOnPush");
      DigitalGpioOnPush = new DeviceConfigVolumeControlModeChoice("DeviceConfigVolumeControlMode.DigitalGpioOnPush");
      DigitalGpioOnRelease = new DeviceConfigVolumeControlModeChoice("DeviceConfigVolumeControlMode.DigitalGpioOnRelease");
      DigitalLsadOnRelease = new DeviceConfigVolumeControlModeChoice("DeviceConfigVolumeControlMode.DigitalLsadOnRelease");

      // Index follows this array: Analog is 0 and DigitalGpioOnRelease is 3. Looking up
      // "DeviceConfigVolumeControlMode.DigitalLsadOnPush" through AllChoices returns
      // DigitalLsadOnPush, and an unknown identifier throws KeyNotFoundException.
      AllChoicesImpl = new ChoiceReadOnlyCollection<DeviceConfigVolumeControlModeChoice>(
        new[]
          {
            Analog, 
            DigitalLsadOnPush, 
            DigitalGpioOnPush, 
            DigitalGpioOnRelease, 
            DigitalLsadOnRelease, 
          });
    }

    /// <summary>
    /// Returns a list of all defined modes.
    /// </summary>
    public static ChoiceReadOnlyCollection<DeviceConfigVolumeControlModeChoice> AllChoices
    {
      // Reading this runs the static constructor first, so the value is never null here.
      get { return AllChoicesImpl; }
    }
  }
}
