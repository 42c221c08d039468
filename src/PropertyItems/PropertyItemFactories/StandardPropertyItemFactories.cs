/*
 * Shared helpers that build property items with preset values. Boolean items are choice items over
 * BooleanChoice.AllChoices. Numeric items are NumericPropertyItems given an initial value.
 */
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories
{
    internal static class StandardPropertyItemFactories
    {
        public static ChoicePropertyItem CreateBooleanItem(string identifier, bool defaultValue)
        {
            return new ChoicePropertyItem(identifier, BooleanChoice.AllChoices.Cast<Choice>(), BooleanChoice.FromBool(defaultValue));
        }

        public static ChoicePropertyItem CreateBooleanItem(string identifier, bool defaultValue, bool initialValue)
        {
            // The default and the current value are set separately here, for example default false
            // with current true. The shorter overload leaves Value to the ChoicePropertyItem
            // constructor.
            return new ChoicePropertyItem(identifier, BooleanChoice.AllChoices.Cast<Choice>(), BooleanChoice.FromBool(defaultValue)) { Value = BooleanChoice.FromBool(initialValue) };
        }

        public static NumericPropertyItem CreateNumericItem(string identifier, decimal initialValue)
        {
            return new NumericPropertyItem(identifier) { Value = initialValue };
        }
    }
}
