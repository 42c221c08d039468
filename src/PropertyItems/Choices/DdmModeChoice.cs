using System.Diagnostics.CodeAnalysis;

namespace TorreVik.Eulear.EulearApi.PropertyItems.Choices
{
  /// <summary>
  /// Fixed set of directional microphone modes. No instances can be created outside this class.
  /// </summary>
  public class DdmModeChoice : PredefinedChoice<DdmModeChoice>
  {
    public static readonly DdmModeChoice AdaptiveDirectionalMic;
    public static readonly DdmModeChoice FixedDirectionalMic;

    /// <summary>
    /// This choice's constructor is private since we 
    /// don't want code outside this class to be able to add 
    /// new choices.
    /// </summary>
    [ExcludeFromCodeCoverage]
    private DdmModeChoice(string choiceIdentifier)
      : base(choiceIdentifier)
    {
    }

    static DdmModeChoice()
    {
      // Both fields must be assigned before the array below is built, or it would contain nulls.
      AdaptiveDirectionalMic = new DdmModeChoice("DdmMode.AdaptiveDirectionalMic");
      FixedDirectionalMic = new DdmModeChoice("DdmMode.FixedDirectionalMic");

      // Array order defines Index: AdaptiveDirectionalMic is 0 and FixedDirectionalMic is 1.
      AllChoicesImpl = new ChoiceReadOnlyCollection<DdmModeChoice>(
        new[]
          {
            AdaptiveDirectionalMic, 
            FixedDirectionalMic, 
          });
    }

    /// <summary>
    /// Returns a list of all defined modes.
    /// </summary>
    public static ChoiceReadOnlyCollection<DdmModeChoice> AllChoices
    {
      get { return AllChoicesImpl; }
    }
  }
}
