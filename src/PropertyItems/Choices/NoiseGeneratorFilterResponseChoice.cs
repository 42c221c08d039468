/*
 * Defines twenty-five noise generator filter responses as singletons created in the static
 * constructor: custom, flat, low cutoff, high cutoff and band shapes. The static constructor then
 * registers them in a list, and that list's order, not declaration order, sets each choice's Index
 * and the order of AllChoices. Identifier lookup through AllChoices maps each
 * "NoiseGeneratorFilterResponse." string back to its singleton.
 */
using System.Diagnostics.CodeAnalysis;

namespace TorreVik.Eulear.EulearApi.PropertyItems.Choices
{
  public class NoiseGeneratorFilterResponseChoice : PredefinedChoice<NoiseGeneratorFilterResponseChoice>
  {
    /// <summary>
    /// Declared first but placed second in AllChoices, so its Index is 1, not 0; Flat below is at
    /// Index 0.
    /// </summary>
    public static readonly NoiseGeneratorFilterResponseChoice Custom;
    public static readonly NoiseGeneratorFilterResponseChoice Flat;
    /// <summary>
    /// The nine low-cutoff choices occupy Index 2 to 10 in ascending frequency. For example,
    /// LowCutoff100Hz is 2 and LowCutoff3000Hz is 10.
    /// </summary>
    public static readonly NoiseGeneratorFilterResponseChoice LowCutoff100Hz;
    public static readonly NoiseGeneratorFilterResponseChoice LowCutoff125Hz;
    public static readonly NoiseGeneratorFilterResponseChoice LowCutoff250Hz;
    public static readonly NoiseGeneratorFilterResponseChoice LowCutoff500Hz;
    public static readonly NoiseGeneratorFilterResponseChoice LowCutoff750Hz;
    public static readonly NoiseGeneratorFilterResponseChoice LowCutoff1000Hz;
    public static readonly NoiseGeneratorFilterResponseChoice LowCutoff1500Hz;
    public static readonly NoiseGeneratorFilterResponseChoice LowCutoff2000Hz;
    public static readonly NoiseGeneratorFilterResponseChoice LowCutoff3000Hz;
    /// <summary>
    /// The six high-cutoff choices follow at Index 11 to 16. HighCutoff2000Hz shares a frequency
    /// with LowCutoff2000Hz but is a distinct choice with its own identifier.
    /// </summary>
    public static readonly NoiseGeneratorFilterResponseChoice HighCutoff2000Hz;
    public static readonly NoiseGeneratorFilterResponseChoice HighCutoff3000Hz;
    public static readonly NoiseGeneratorFilterResponseChoice HighCutoff4000Hz;
    public static readonly NoiseGeneratorFilterResponseChoice HighCutoff5000Hz;
    public static readonly NoiseGeneratorFilterResponseChoice HighCutoff6000Hz;
    public static readonly NoiseGeneratorFilterResponseChoice HighCutoff7000Hz;
    /// <summary>
    /// Band choices take Index 17 to 24. The four 1000 Hz wide bands come first, then the four 2000
    /// Hz wide bands, and each group is ordered by centre from 2000 to 5000 Hz.
    /// </summary>
    public static readonly NoiseGeneratorFilterResponseChoice Band1000HzWideCentre2000Hz;
    public static readonly NoiseGeneratorFilterResponseChoice Band1000HzWideCentre3000Hz;
    public static readonly NoiseGeneratorFilterResponseChoice Band1000HzWideCentre4000Hz;
    public static readonly NoiseGeneratorFilterResponseChoice Band1000HzWideCentre5000Hz;
    public static readonly NoiseGeneratorFilterResponseChoice Band2000HzWideCentre2000Hz;
    public static readonly NoiseGeneratorFilterResponseChoice Band2000HzWideCentre3000Hz;
    public static readonly NoiseGeneratorFilterResponseChoice Band2000HzWideCentre4000Hz;
    public static readonly NoiseGeneratorFilterResponseChoice Band2000HzWideCentre5000Hz;

    /// <summary>
    /// This choice's constructor is private since we 
    /// don't want code outside this class to be able to add 
    /// new choices.
    /// </summary>
    [ExcludeFromCodeCoverage]
    private NoiseGeneratorFilterResponseChoice(string choiceIdentifier)
      : base(choiceIdentifier)
    {
    }

    /// <summary>
    /// Assigns every field before building the list. The constructor is private and called only
    /// here, so these are the only instances, and this runs before any static member of the class
    /// is first used.
    /// </summary>
    static NoiseGeneratorFilterResponseChoice()
    {
      // Each identifier must be unique: the collection maps identifiers to choices with a
      // dictionary, so a duplicate would throw and leave the whole type unusable.
      Custom = new NoiseGeneratorFilterResponseChoice("NoiseGeneratorFilterResponse.Custom");
      Flat = new NoiseGeneratorFilterResponseChoice("NoiseGeneratorFilterResponse.Flat");
      LowCutoff100Hz = new NoiseGeneratorFilterResponseChoice("NoiseGeneratorFilterResponse.LowCutoff100Hz");
      LowCutoff125Hz = new NoiseGeneratorFilterResponseChoice("NoiseGeneratorFilterResponse.LowCutoff125Hz");
      LowCutoff250Hz = new NoiseGeneratorFilterResponseChoice("NoiseGeneratorFilterResponse.LowCutoff250Hz");
      LowCutoff500Hz = new NoiseGeneratorFilterResponseChoice("NoiseGeneratorFilterResponse.LowCutoff500Hz");
      LowCutoff750Hz = new NoiseGeneratorFilterResponseChoice("NoiseGeneratorFilterResponse.LowCutoff750Hz");
      LowCutoff1000Hz = new NoiseGeneratorFilterResponseChoice("NoiseGeneratorFilterResponse.LowCutoff1000Hz");
      LowCutoff1500Hz = new NoiseGeneratorFilterResponseChoice("NoiseGeneratorFilterResponse.LowCutoff1500Hz");
      LowCutoff2000Hz = new NoiseGeneratorFilterResponseChoice("NoiseGeneratorFilterResponse.LowCutoff2000Hz");
      LowCutoff3000Hz = new NoiseGeneratorFilterResponseChoice("NoiseGeneratorFilterResponse.LowCutoff3000Hz");
      HighCutoff2000Hz = new NoiseGeneratorFilterResponseChoice("NoiseGeneratorFilterResponse.HighCutoff2000Hz");
      HighCutoff3000Hz = new NoiseGeneratorFilterResponseChoice("NoiseGeneratorFilterResponse.HighCutoff3000Hz");
      HighCutoff4000Hz = new NoiseGeneratorFilterResponseChoice("NoiseGeneratorFilterResponse.HighCutoff4000Hz");
      HighCutoff5000Hz = new NoiseGeneratorFilterResponseChoice("NoiseGeneratorFilterResponse.HighCutoff5000Hz");
      HighCutoff6000Hz = new NoiseGeneratorFilterResponseChoice("NoiseGeneratorFilterResponse.HighCutoff6000Hz");
      HighCutoff7000Hz = new NoiseGeneratorFilterResponseChoice("NoiseGeneratorFilterResponse.HighCutoff7000Hz");
      Band1000HzWideCentre2000Hz = new NoiseGeneratorFilterResponseChoice("NoiseGeneratorFilterResponse.Band1000HzWideCentre2000Hz");
      Band1000HzWideCentre3000Hz = new NoiseGeneratorFilterResponseChoice("NoiseGeneratorFilterResponse.Band1000HzWideCentre3000Hz");
      Band1000HzWideCentre4000Hz = new NoiseGeneratorFilterResponseChoice("NoiseGeneratorFilterResponse.Band1000HzWideCentre4000Hz");
      Band1000HzWideCentre5000Hz = new NoiseGeneratorFilterResponseChoice("NoiseGeneratorFilterResponse.Band1000HzWideCentre5000Hz");
      Band2000HzWideCentre2000Hz = new NoiseGeneratorFilterResponseChoice("NoiseGeneratorFilterResponse.Band2000HzWideCentre2000Hz");
      Band2000HzWideCentre3000Hz = new NoiseGeneratorFilterResponseChoice("NoiseGeneratorFilterResponse.Band2000HzWideCentre3000Hz");
      Band2000HzWideCentre4000Hz = new NoiseGeneratorFilterResponseChoice("NoiseGeneratorFilterResponse.Band2000HzWideCentre4000Hz");
      Band2000HzWideCentre5000Hz = new NoiseGeneratorFilterResponseChoice("NoiseGeneratorFilterResponse.Band2000HzWideCentre5000Hz");

      // This array, not the field order, defines Index and enumeration order, and it puts Flat
      // ahead of Custom. Adding a choice means assigning its field above and inserting it here.
      // Inserting mid-list shifts the Index of every later entry.
      AllChoicesImpl = new ChoiceReadOnlyCollection<NoiseGeneratorFilterResponseChoice>(
        new[]
          {
            Flat,
            Custom,
            LowCutoff100Hz,
            LowCutoff125Hz,
            LowCutoff250Hz,
            LowCutoff500Hz,
            LowCutoff750Hz,
            LowCutoff1000Hz,
            LowCutoff1500Hz,
            LowCutoff2000Hz,
            LowCutoff3000Hz,
            HighCutoff2000Hz,
            HighCutoff3000Hz,
            HighCutoff4000Hz,
            HighCutoff5000Hz,
            HighCutoff6000Hz,
            HighCutoff7000Hz,
            Band1000HzWideCentre2000Hz,
            Band1000HzWideCentre3000Hz,
            Band1000HzWideCentre4000Hz,
            Band1000HzWideCentre5000Hz,
            Band2000HzWideCentre2000Hz,
            Band2000HzWideCentre3000Hz,
            Band2000HzWideCentre4000Hz,
            Band2000HzWideCentre5000Hz,
          });
    }

    /// <summary>
    /// Returns a list of all defined modes.
    /// </summary>
    public static ChoiceReadOnlyCollection<NoiseGeneratorFilterResponseChoice> AllChoices
    {
      // Reading AllChoices runs the static constructor first, so the returned list is always the
      // populated one; AllChoices["NoiseGeneratorFilterResponse.Flat"] returns Flat.
      get { return AllChoicesImpl; }
    }
  }
}
