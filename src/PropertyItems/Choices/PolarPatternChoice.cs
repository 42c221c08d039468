using System.Diagnostics.CodeAnalysis;

namespace TorreVik.Eulear.EulearApi.PropertyItems.Choices
{
  /// <summary>
  /// Fixed set of microphone polar patterns. No instances can be created outside this class.
  /// </summary>
  public class PolarPatternChoice : PredefinedChoice<PolarPatternChoice>
  {
    public static readonly PolarPatternChoice BiDirectional;
    public static readonly PolarPatternChoice HyperCardioid;
    public static readonly PolarPatternChoice SuperCardioid;
    public static readonly PolarPatternChoice Cardioid;
    public static readonly PolarPatternChoice OmniDirectional;

    /// <summary>
    /// This choice's constructor is private since we 
    /// don't want code outside this class to be able to add 
    /// new choices.
    /// </summary>
    [ExcludeFromCodeCoverage]
    private PolarPatternChoice(string choiceIdentifier)
      : base(choiceIdentifier)
    {
    }

    static PolarPatternChoice()
    {
      // All five must be assigned before the array below reads them.
      BiDirectional = new PolarPatternChoice("PolarPattern.BiDirectional");
      HyperCardioid = new PolarPatternChoice("PolarPattern.HyperCardioid");
      SuperCardioid = new PolarPatternChoice("PolarPattern.SuperCardioid");
      Cardioid = new PolarPatternChoice("PolarPattern.Cardioid");
      OmniDirectional = new PolarPatternChoice("PolarPattern.OmniDirectional");

      // Array order defines Index and matches declaration order: BiDirectional is 0, Cardioid is 3
      // and OmniDirectional is 4. Reordering changes every stored index and every list built from
      // AllChoices.
      AllChoicesImpl = new ChoiceReadOnlyCollection<PolarPatternChoice>(
        new[]
          {
            BiDirectional, 
            HyperCardioid, 
            SuperCardioid, 
            Cardioid, 
            OmniDirectional, 
          });
    }

    /// <summary>
    /// Returns a list of all defined modes.
    /// </summary>
    public static ChoiceReadOnlyCollection<PolarPatternChoice> AllChoices
    {
      get { return AllChoicesImpl; }
    }
  }
}
