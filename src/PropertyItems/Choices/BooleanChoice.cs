using System;
using System.Diagnostics.CodeAnalysis;

namespace TorreVik.Eulear.EulearApi.PropertyItems.Choices
{
  /// <summary>
  /// Represents the choice between True and False.
  /// False is the default value.
  /// </summary>
  public class BooleanChoice : PredefinedChoice<BooleanChoice>
  {
    /// <summary>
    /// Assigned in the static constructor. These must exist before AllChoicesImpl is built from
    /// them.
    /// </summary>
    public static readonly BooleanChoice True;
    public static readonly BooleanChoice False;

    static BooleanChoice()
    {
      True = new BooleanChoice("Boolean.True");
      False = new BooleanChoice("Boolean.False");

      // False comes first, so its Index is 0 and True's Index is 1. Reordering this array changes
      // both indexes.
      AllChoicesImpl = new ChoiceReadOnlyCollection<BooleanChoice>(new[] { False, True });
    }

    /// <summary>
    /// This choice's constructor is private since we 
    /// don't want code outside this class to be able to add 
    /// new choices.
    /// </summary>
    [ExcludeFromCodeCoverage]
    private BooleanChoice(string choiceIdentifier)
      : base(choiceIdentifier)
    {
    }

    /// <summary>
    /// Returns a list of all defined choices.
    /// </summary>
    public static ChoiceReadOnlyCollection<BooleanChoice> AllChoices
    {
      get { return AllChoicesImpl; }
    }

    /// <summary>
    /// Returns "True" if the given boolean value is true, otherwise
    /// it returns "False".
    /// </summary>
    public static BooleanChoice FromBool(bool value)
    {
      // No other instance can be returned, so a reference comparison against True or False is
      // enough.
      return value ? True : False;
    }

    /// <summary>
    /// Returns the boolean value of this choice.
    /// False is the default value.
    /// </summary>
    public bool AsBool()
    {
      // Reference comparison works because the constructor is private and only two instances
      // exist. Any choice other than True gives false.
      return this == True;
    }
  }
}
