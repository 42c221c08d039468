/*
 * Extension methods that give typed access to PropertyItem values: they cast a general item to its
 * concrete subtype, treat both a null reference and PropertyItem.Null as absent, and read or write
 * boolean, decimal, choice and version values. Setters return the item they changed so calls can
 * be chained. The Safe-prefixed setters go through Safe so that absent items pass through
 * untouched. Boolean values are kept as a BooleanChoice inside a ChoicePropertyItem rather than in
 * an item type of their own.
 */
using System;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.PropertyItems
{
    public static class PropertyItemExtensions
    {
        /// <summary>
        /// Each As* method is a plain cast: a null reference comes back as null, and an item of
        /// another runtime type raises InvalidCastException.
        /// </summary>
        public static NumericPropertyItem AsNumeric(this PropertyItem propertyItem)
        {
            return (NumericPropertyItem) propertyItem;
        }

        public static NumericCollectionPropertyItem AsNumericCollection(this PropertyItem propertyItem)
        {
            return (NumericCollectionPropertyItem) propertyItem;
        }

        public static ChoicePropertyItem AsChoice(this PropertyItem propertyItem)
        {
            return (ChoicePropertyItem) propertyItem;
        }

        public static PointsPropertyItem AsPoints(this PropertyItem propertyItem)
        {
            return (PointsPropertyItem) propertyItem;
        }

        public static BytesPropertyItem AsBytes(this PropertyItem propertyItem)
        {
            return (BytesPropertyItem) propertyItem;
        }

        public static StringPropertyItem AsString(this PropertyItem propertyItem)
        {
            return (StringPropertyItem)propertyItem;
        }

        public static VersionPropertyItem AsVersion(this PropertyItem propertyItem)
        {
            return (VersionPropertyItem)propertyItem;
        }

        public static bool IsNotNull(this PropertyItem propertyItem)
        {
            return ! IsNull(propertyItem);
        }

        public static bool IsNull(this PropertyItem propertyItem)
        {
            // Both a missing reference and the shared PropertyItem.Null item count as absent, so
            // callers need not test for either separately.
            return propertyItem == null || propertyItem == PropertyItem.Null;
        }

        /// <summary>
        /// Runs the action only for a present item and returns the input either way, so it can sit
        /// in the middle of a call chain.
        /// </summary>
        public static PropertyItem IfNotNullDo(this PropertyItem propertyItem, Action<PropertyItem> action)
        {
            if (IsNotNull(propertyItem))
            {
                action(propertyItem);
            }

            return propertyItem;
        }

        public static bool AsBool(this PropertyItem propertyItem)
        {
            // Requires a ChoicePropertyItem whose current value is a BooleanChoice; otherwise one
            // of the two casts throws InvalidCastException.
            return ((BooleanChoice) AsChoice(propertyItem).Value).AsBool();
        }

        public static bool? AsOptionalBool(this PropertyItem propertyItem)
        {
            return IsNotNull(propertyItem) ? (bool?) AsBool(propertyItem) : null;
        }

        public static bool AsBoolOrFalseIfNull(this PropertyItem propertyItem)
        {
            return AsBoolOrDefaultIfNull(propertyItem, false);
        }

        public static bool AsBoolOrTrueIfNull(this PropertyItem propertyItem)
        {
            return AsBoolOrDefaultIfNull(propertyItem, true);
        }

        /// <summary>
        /// Absent items yield the supplied default; present ones must meet the same requirements as
        /// AsBool.
        /// </summary>
        private static bool AsBoolOrDefaultIfNull(this PropertyItem propertyItem, bool defaultValue)
        {
            return IsNull(propertyItem) ? defaultValue : AsBool(propertyItem);
        }

        private static Func<PropertyItem, TIn, PropertyItem> Safe<TIn>(Func<PropertyItem, TIn, PropertyItem> f)
        {
            // An absent input, whether null or PropertyItem.Null, is returned as is without
            // calling f, so the Safe* setters never cast an absent item.
            return (p, i) => IsNull(p) ? p : f(p, i);
        }

        public static PropertyItem SafeSetBool(this PropertyItem propertyItem, bool value)
        {
            return Safe<bool>(SetBool)(propertyItem, value);
        }

        public static PropertyItem SetBool(this PropertyItem propertyItem, bool value)
        {
            ChoicePropertyItem choicePropertyItem = AsChoice(propertyItem);
            choicePropertyItem.Value = BooleanChoice.FromBool(value);
            return choicePropertyItem;
        }

        public static PropertyItem SafeSetDecimal(this PropertyItem propertyItem, decimal value)
        {
            return Safe<decimal>(SetDecimal)(propertyItem, value);
        }

        public static PropertyItem SetDecimal(this PropertyItem propertyItem, decimal value)
        {
            NumericPropertyItem numericPropertyItem = AsNumeric(propertyItem);
            numericPropertyItem.Value = value;
            return numericPropertyItem;
        }

        public static decimal GetDecimal(this PropertyItem propertyItem)
        {
            return AsNumeric(propertyItem).Value;
        }

        public static decimal? GetOptionalDecimal(this PropertyItem propertyItem)
        {
            return IsNotNull(propertyItem) ? GetDecimal(propertyItem) : (decimal?) null;
        }

        public static PropertyItem RotateBy(this PropertyItem propertyItem, int rotateBy)
        {
            ChoicePropertyItem choicePropertyItem = AsChoice(propertyItem);
            // The new value comes from RotateElementBy applied to the current value and the
            // offset, and is stored back on the same item.
            choicePropertyItem.Value = choicePropertyItem.Choices.RotateElementBy(choicePropertyItem.Value, rotateBy);
            return choicePropertyItem;
        }

        public static PropertyItem SetById(this PropertyItem propertyItem, string choiceId)
        {
            ChoicePropertyItem choicePropertyItem = AsChoice(propertyItem);
            // An identifier that is not among the item's choices clears the value to null instead
            // of throwing.
            choicePropertyItem.Value = choicePropertyItem.Choices.ContainsKey(choiceId) ? choicePropertyItem.Choices[choiceId] : null;
            return choicePropertyItem;
        }

        public static PropertyItem SetByChoice(this PropertyItem propertyItem, Choice choice)
        {
            // The choice is looked up by its identifier, so the item ends up holding its own
            // Choices entry, which is not necessarily the instance passed in.
            return SetById(propertyItem, choice.ChoiceIdentifier);
        }

        public static PropertyItem SetVersion(this PropertyItem propertyItem, long versionValue)
        {
            // The cast keeps the low 32 bits in the default unchecked context, and the bits are
            // split as major = bits 16 and up, minor = bits 8 to 15, build = bits 0 to 7. For
            // example, 0x010203 gives 1.2.3. A negative int gives a negative major, which the
            // Version constructor rejects with ArgumentOutOfRangeException.
            int versionAsInt = (int) versionValue;
            VersionPropertyItem versionPropertyItem = AsVersion(propertyItem);
            versionPropertyItem.Value = new Version(versionAsInt >> 16, (versionAsInt >> 8) & 0xFF, versionAsInt & 0xFF);
            return versionPropertyItem;
        }

    }
}
