using System.Diagnostics.CodeAnalysis;

namespace TorreVik.Eulear.EulearApi.PropertyItems.Choices
{
  /// <summary>
  /// This class is part of the API for EULEAR.
  /// </summary>
  public class WnrSuppressionStrengthChoice : PredefinedChoice<WnrSuppressionStrengthChoice>
  {
    /// <summary>
    /// The fields are declared before the static constructor, which assigns them.
    /// </summary>
    public static readonly WnrSuppressionStrengthChoice VeryWeak;
    public static readonly WnrSuppressionStrengthChoice Weak;
    public static readonly WnrSuppressionStrengthChoice Medium;
    public static readonly WnrSuppressionStrengthChoice Strong;
    public static readonly WnrSuppressionStrengthChoice VeryStrong;

    static WnrSuppressionStrengthChoice()
    {
      // All five must be assigned before the array below reads them.
      VeryWeak = new WnrSuppressionStrengthChoice("WnrSuppressionStrength.VeryWeak");
      Weak = new WnrSuppressionStrengthChoice("WnrSuppressionStrength.Weak");
      Medium = new WnrSuppressionStrengthChoice("WnrSuppressionStrength.Medium");
      Strong = new WnrSuppressionStrengthChoice("WnrSuppressionStrength.Strong");
      VeryStrong = new WnrSuppressionStrengthChoice("WnrSuppressionStrength.VeryStrong");

      // Array order runs from weakest to strongest, so Index rises with strength: VeryWeak is 0
      // and VeryStrong is 4. Code that compares indexes relies on this order.
      AllChoicesImpl = new ChoiceReadOnlyCollection<WnrSuppressionStrengthChoice>(
        new[]
          {
            VeryWeak,
            Weak,
            Medium,
            Strong,
            VeryStrong
          });
    }

    /// <summary>
    /// This choice's constructor is private since we 
    /// don't want code outside this class to be able to add 
    /// new choices.
    /// </summary>
    [ExcludeFromCodeCoverage]
    private WnrSuppressionStrengthChoice(string choiceIdentifier)
      : base(choiceIdentifier)
    {
    }

    /// <summary>
    /// Returns a list of all defined choices.
    /// </summary>
    public static ChoiceReadOnlyCollection<WnrSuppressionStrengthChoice> AllChoices
    {
      get { return AllChoicesImpl; }
    }
  }
}
