/*
 * Defines four rocker switch modes as singletons built in the static constructor. It lists them,
 * in declaration order, as AllChoices, which also drives Index and identifier lookup.
 */
using System.Diagnostics.CodeAnalysis;

namespace TorreVik.Eulear.EulearApi.PropertyItems.Choices
{
  public class RockerSwitchModeChoice : PredefinedChoice<RockerSwitchModeChoice>
  {
    public static readonly RockerSwitchModeChoice ShortPressVolumeLongPressProgram;
    public static readonly RockerSwitchModeChoice ShortPressProgramLongPressVolume;
    public static readonly RockerSwitchModeChoice ShortPressProgram;
    public static readonly RockerSwitchModeChoice ShortPressVolumeLongPressReleaseProgram;

    /// <summary>
    /// This choice's constructor is private since we 
    /// don't want code outside this class to be able to add 
    /// new choices.
    /// </summary>
    [ExcludeFromCodeCoverage]
    private RockerSwitchModeChoice(string choiceIdentifier)
      : base(choiceIdentifier)
    {
    }

    /// <summary>
    /// Runs once, before the first use of any static member, so all four fields and AllChoicesImpl
    /// are set together.
    /// </summary>
    static RockerSwitchModeChoice()
    {
      ShortPressVolumeLongPressProgram = new RockerSwitchModeChoice("RockerSwitchMode.ShortPressVolumeLongPressProgram");
      ShortPressProgramLongPressVolume = new RockerSwitchModeChoice("RockerSwitchMode.ShortPressProgramLongPressVolume");
      ShortPressProgram = new RockerSwitchModeChoice("RockerSwitchMode.ShortPressProgram");
      ShortPressVolumeLongPressReleaseProgram = new RockerSwitchModeChoice("RockerSwitchMode.ShortPressVolumeLongPressReleaseProgram");

      // Index follows this order: ShortPressVolumeLongPressProgram is 0 and
      // ShortPressVolumeLongPressReleaseProgram is 3. A choice left out of this list would still
      // exist, but IndexOf would give it Index -1.
      AllChoicesImpl = new ChoiceReadOnlyCollection<RockerSwitchModeChoice>(
        new[]
          {
            ShortPressVolumeLongPressProgram,
            ShortPressProgramLongPressVolume, 
            ShortPressProgram,
            ShortPressVolumeLongPressReleaseProgram,
          });
    }

    /// <summary>
    /// Returns a list of all defined modes.
    /// </summary>
    public static ChoiceReadOnlyCollection<RockerSwitchModeChoice> AllChoices
    {
      // Always the list built in the static constructor, the same instance on each call.
      get { return AllChoicesImpl; }
    }
  }
}
