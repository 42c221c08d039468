using System.Diagnostics.CodeAnalysis;

namespace TorreVik.Eulear.EulearApi.PropertyItems.Choices
{
  /// <summary>
  /// Two-value set of mixed input modes. No instances can be created outside this class.
  /// </summary>
  public class MixedModeChoice : PredefinedChoice<MixedModeChoice>
  {
    public static readonly MixedModeChoice FrontAndTelecoil;
    public static readonly MixedModeChoice FrontAndDai;
    
    /// <summary>
    /// This choice's constructor is private since we 
    /// don't want code outside this class to be able to add 
    /// new choices.
    /// </summary>
    [ExcludeFromCodeCoverage]
    private MixedModeChoice(string choiceIdentifier)
      : base(choiceIdentifier)
    {
    }

    static MixedModeChoice()
    {
      // Both must be assigned before the array below is built.
      FrontAndTelecoil = new MixedModeChoice("MixedMode.FrontAndTelecoil");
      FrontAndDai = new MixedModeChoice("MixedMode.FrontAndDai");

      // FrontAndTelecoil is index 0 and FrontAndDai is index 1.
      AllChoicesImpl = new ChoiceReadOnlyCollection<MixedModeChoice>(
        new[]
          {
            FrontAndTelecoil, 
            FrontAndDai, 
          });
    }

    /// <summary>
    /// Returns a list of all defined modes.
    /// </summary>
    public static ChoiceReadOnlyCollection<MixedModeChoice> AllChoices
    {
      get { return AllChoicesImpl; }
    }
  }
}
