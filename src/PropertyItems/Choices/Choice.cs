using System;

namespace TorreVik.Eulear.EulearApi.PropertyItems.Choices
{
  /// <summary>
  /// Base class for all items that represent "choice"
  /// </summary>
  public class Choice
  {
    /// <summary>
    /// This choice represents that a parameter does not have a value,
    /// that is, the value is null
    /// </summary>
    public static readonly Choice None = new Choice("Choice.None");
    /// <summary>
    /// Never null or empty after construction. Equality and hashing depend on it.
    /// </summary>
    public string ChoiceIdentifier { get; private set; }

    /// <summary>
    /// Create a choice.
    /// choiceIdentifier must be unique and at least one character long.
    /// </summary>
    public Choice(string choiceIdentifier)
    {
      // The null check comes first so a null argument raises ArgumentNullException, not the more
      // general ArgumentException below.
      if (choiceIdentifier == null)
        throw new ArgumentNullException("choiceIdentifier");
      if (String.IsNullOrEmpty(choiceIdentifier))
        throw new ArgumentException("choiceIdentifier must be at least 1 character long");

      ChoiceIdentifier = choiceIdentifier;
    }

    /// <summary>
    /// Compares identifiers as strings, so two distinct Choice objects with the same identifier are
    /// equal.
    /// </summary>
    public bool Equals(Choice other)
    {
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      return Equals(other.ChoiceIdentifier, ChoiceIdentifier);
    }

    public override bool Equals(object obj)
    {
      if (obj == null) return false;
      if (ReferenceEquals(this, obj)) return true;
      // Only plain Choice objects compare by identifier here. For any derived type, the object
      // must be the same reference.
      return obj.GetType() == typeof(Choice) && Equals((Choice)obj);
    }

    public override int GetHashCode()
    {
      // Consistent with Equals, which compares the same identifier.
      return ChoiceIdentifier.GetHashCode();
    }

    public override string ToString()
    {
      return ChoiceIdentifier;
    }
  }
}
