using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.PropertyItems.Choices
{
  /// <summary>
  /// This class provides a collection of choices.
  /// It derives from the .Net framework's ReadOnlyCollection class
  /// so new choices cannot be added from outside this class.  It also
  /// supports looking up a specific choice by its identifier.
  /// </summary>
  public class ChoiceReadOnlyCollection<T> : ReadOnlyCollection<T>
    where T : Choice
  {
    /// <summary>
    /// The input is enumerated twice, once for the list and once for the dictionary. A one-shot
    /// sequence would leave the dictionary empty.
    /// </summary>
    public ChoiceReadOnlyCollection(IEnumerable<T> choices)
      : base(choices.ToList())
    {
      // ToDictionary throws ArgumentException if two choices share an identifier. Identifiers
      // within one set must therefore be unique.
      ChoiceDictionary = choices.ToDictionary(x => x.ChoiceIdentifier, x => x);
    }

    /// <summary>
    /// Dictionary that maps choice IDs to choices
    /// </summary>
    private Dictionary<string, T> ChoiceDictionary { get; set; }

    /// <summary>
    /// Gets the choice corresponding to the given identifier.
    /// If the identifier is unknown, this method throws a KeyNotFoundException.
    /// </summary>
    public T this[string id]
    {
      // An unknown id throws KeyNotFoundException. Call ContainsKey first when the id comes from
      // outside.
      get { return ChoiceDictionary[id]; }
    }

    /// <summary>
    /// Returns true if the specified identifier is known.
    /// </summary>
    public bool ContainsKey(string id)
    {
      // Keys compare with the default ordinal, case-sensitive string comparer.
      return ChoiceDictionary.ContainsKey(id);
    }
  }
}
