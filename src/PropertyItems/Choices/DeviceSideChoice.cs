using System.Diagnostics.CodeAnalysis;

namespace TorreVik.Eulear.EulearApi.PropertyItems.Choices
{
  /// <summary>
  /// Two-value set for which side a device is on.
  /// </summary>
  public class DeviceSideChoice : PredefinedChoice<DeviceSideChoice>
  {
    public static readonly DeviceSideChoice Right;
    public static readonly DeviceSideChoice Left;

    /// <summary>
    /// This choice's constructor is private since we 
    /// don't want code outside this class to be able to add 
    /// new choices.
    /// </summary>
    [ExcludeFromCodeCoverage]
    private DeviceSideChoice(string choiceIdentifier)
      : base(choiceIdentifier)
    {
    }

    static DeviceSideChoice()
    {
      // Right is created first, but creation order has no effect on Index.
      Right = new DeviceSideChoice("DeviceSide.Right");
      Left = new DeviceSideChoice("DeviceSide.Left");

      // Left is listed first, so Left.Index is 0 and Right.Index is 1. This is the reverse of the
      // field order above.
      AllChoicesImpl = new ChoiceReadOnlyCollection<DeviceSideChoice>(
        new[]
          {
            Left, 
            Right, 
          });
    }

    /// <summary>
    /// Returns a list of all defined modes.
    /// </summary>
    public static ChoiceReadOnlyCollection<DeviceSideChoice> AllChoices
    {
      get { return AllChoicesImpl; }
    }
  }
}
