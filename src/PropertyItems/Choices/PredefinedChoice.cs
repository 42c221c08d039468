using System;

namespace TorreVik.Eulear.EulearApi.PropertyItems.Choices
{
  /// <summary>
  /// The self-referencing constraint gives each derived class its own copy of the static
  /// AllChoicesImpl, because a static member of a generic type exists once per closed type.
  /// </summary>
  public abstract class PredefinedChoice<T> : Choice 
    where T : PredefinedChoice<T>
  {
    protected PredefinedChoice(string choiceIdentifier)
      : base(choiceIdentifier)
    {
    }

    /// <summary>
    /// Returns an index indicating where this choice is in the global list 
    /// of all defined choices.
    /// If the choice is not in the list, -1 is returned.
    /// </summary>
    public int Index
    {
      // Linear search through the set, so the cost grows with the number of choices. The value
      // depends on array order in the derived static constructor.
      get { return AllChoicesImpl.IndexOf((T) this); }
    }

    /// <summary>
    /// Implementation of AllChoices in derived classes.
    /// </summary>
    protected static ChoiceReadOnlyCollection<T> AllChoicesImpl { get; set; }
  }
}
