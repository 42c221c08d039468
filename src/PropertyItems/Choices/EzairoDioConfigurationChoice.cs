/*
 * Defines five DIO configuration choices as singletons registered in the static constructor and
 * exposed through AllChoices. Undefined and Inconsistent sit alongside three concrete modes.
 */
using System.Diagnostics.CodeAnalysis;

namespace TorreVik.Eulear.EulearApi.PropertyItems.Choices
{
  public class EzairoDioConfigurationChoice : PredefinedChoice<EzairoDioConfigurationChoice>
  {
    public static readonly EzairoDioConfigurationChoice Undefined;
    public static readonly EzairoDioConfigurationChoice Inconsistent;
    public static readonly EzairoDioConfigurationChoice Ezairo7110ModeOne;
    public static readonly EzairoDioConfigurationChoice Ezairo7110ModeTwo;
    public static readonly EzairoDioConfigurationChoice Ezairo7150ModeOne;

    /// <summary>
    /// This choice's constructor is private since we 
    /// don't want code outside this class to be able to add 
    /// new choices.
    /// </summary>
    [ExcludeFromCodeCoverage]
    private EzairoDioConfigurationChoice(string choiceIdentifier)
      : base(choiceIdentifier)
    {
    }

    /// <summary>
    /// Every field must be assigned before the collection is built below. A null entry would fail
    /// when the collection maps identifiers, and the type would then fail to initialise.
    /// </summary>
    static EzairoDioConfigurationChoice()
    {
      Undefined = new EzairoDioConfigurationChoice("EzairoDioConfiguration.Undefined");
      Inconsistent = new EzairoDioConfigurationChoice("EzairoDioConfiguration.Inconsistent");
      Ezairo7110ModeOne = new EzairoDioConfigurationChoice("EzairoDioConfiguration.Ezairo7110ModeOne");
      Ezairo7110ModeTwo = new EzairoDioConfigurationChoice("EzairoDioConfiguration.Ezairo7110ModeTwo");
      Ezairo7150ModeOne = new EzairoDioConfigurationChoice("EzairoDioConfiguration.Ezairo7150ModeOne");

      // Order matches declaration, so Undefined has Index 0 and Ezairo7150ModeOne has Index 4.
      AllChoicesImpl = new ChoiceReadOnlyCollection<EzairoDioConfigurationChoice>(new[] { Undefined, Inconsistent, Ezairo7110ModeOne, Ezairo7110ModeTwo, Ezairo7150ModeOne });
    }

    /// <summary>
    /// Returns a list of all defined choices.
    /// </summary>
    public static ChoiceReadOnlyCollection<EzairoDioConfigurationChoice> AllChoices
    {
      // Returns the same collection instance on every call.
      get { return AllChoicesImpl; }
    }
  }
}
