using System.Diagnostics.CodeAnalysis;

namespace TorreVik.Eulear.EulearApi.PropertyItems.Choices
{
  /// <summary>
  /// Fixed set of feedback-cancellation modes. No instances can be created outside this class.
  /// </summary>
  public class DfbcModeChoice : PredefinedChoice<DfbcModeChoice>
  {
    public static readonly DfbcModeChoice SlowFbc;
    public static readonly DfbcModeChoice FastFbc;
    public static readonly DfbcModeChoice SlowWeakDfbc;
    public static readonly DfbcModeChoice FastWeakDfbc;
    public static readonly DfbcModeChoice SlowStrongDfbc;
    public static readonly DfbcModeChoice FastStrongDfbc;

    /// <summary>
    /// This choice's constructor is private since we 
    /// don't want code outside this class to be able to add 
    /// new choices.
    /// </summary>
    [ExcludeFromCodeCoverage]
    private DfbcModeChoice(string choiceIdentifier)
      : base(choiceIdentifier)
    {
    }

    static DfbcModeChoice()
    {
      // Creation order here differs from the array below and has no effect on Index.
      SlowFbc = new DfbcModeChoice("DfbcMode.SlowFbc");
      FastFbc = new DfbcModeChoice("DfbcMode.FastFbc");
      SlowWeakDfbc = new DfbcModeChoice("DfbcMode.SlowWeakDfbc");
      FastWeakDfbc = new DfbcModeChoice("DfbcMode.FastWeakDfbc");
      SlowStrongDfbc = new DfbcModeChoice("DfbcMode.SlowStrongDfbc");
      FastStrongDfbc = new DfbcModeChoice("DfbcMode.FastStrongDfbc");

      // Index follows this array, not the field order. FastFbc is 0, SlowFbc is 1, FastStrongDfbc
      // is 3 and SlowStrongDfbc is 5.
      AllChoicesImpl = new ChoiceReadOnlyCollection<DfbcModeChoice>(
        new[]
          {
            FastFbc,
            SlowFbc,
            FastWeakDfbc,
            FastStrongDfbc,
            SlowWeakDfbc,
            SlowStrongDfbc,
          });
    }

    /// <summary>
    /// Returns a list of all defined modes.
    /// </summary>
    public static ChoiceReadOnlyCollection<DfbcModeChoice> AllChoices
    {
      get { return AllChoicesImpl; }
    }
  }
}
