/*
 * Argument checks that throw InvalidOperationException with a message naming the values, limits
 * and, when given, their units. The checks cover inclusive ranges, the order of two values,
 * all-or-none supply, and collection lengths. The int range check widens its values to decimal and
 * reuses the decimal check.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.Utilities
{
    /// <summary>
    /// Checks that throw InvalidOperationException. Range limits are inclusive: a value equal to
    /// min or max passes.
    /// </summary>
    public static class ExceptionMethods
    {
        public static void ThrowInvalidOperationIfValueOutOfRange(string name, string units, decimal value, decimal min, decimal max)
        {
            if (value < min || value > max)
            {
                // For example, name "Gain", units "dB", value 50, min 0 and max 40 gives "Invalid
                // value for Gain: 50 dB. Gain must be between 0 dB and 40 dB inclusive."
                throw new InvalidOperationException($"Invalid value for {name}: {WithUnits(value, units)}. {name} must be between {WithUnits(min, units)} and {WithUnits(max, units)} inclusive.");
            }
        }

        /// <summary>
        /// Every value is checked; an empty sequence passes.
        /// </summary>
        public static void ThrowInvalidOperationIfAnyOutOfRange(IEnumerable<decimal> values, decimal min, decimal max, string units, string messagePrefix)
        {
            foreach (var value in values)
            {
                if (value < min || value > max)
                {
                    // Only the first out-of-range value is reported. Trailing spaces are trimmed
                    // from the prefix and exactly one space is added.
                    throw new InvalidOperationException($"{messagePrefix.TrimEnd()} {WithUnits(value, units)} is out of range. Values must be between {WithUnits(min, units)} and {WithUnits(max, units)} inclusive.");
                }
            }
        }

        public static void ThrowInvalidOperationIfAnyOutOfRange(IEnumerable<int> values, int min, int max, string units, string messagePrefix)
        {
            // Every int converts exactly to decimal, so the comparisons match the int limits.
            ThrowInvalidOperationIfAnyOutOfRange(values.Select(x => (decimal)x), min, max, units, messagePrefix);
        }

        /// <summary>
        /// Throws when lower is above upper; equal values are in order.
        /// </summary>
        public static void ThrowInvalidOperationIfValuesOutOfOrder(string lowerName, string upperName, string units, decimal lower, decimal upper)
        {
            if (lower > upper)
            {
                throw new InvalidOperationException($"Invalid values for {lowerName} and {upperName}: {WithUnits(lower, units)} and {WithUnits(upper, units)}. {lowerName} must not be greater than {upperName}.");
            }
        }

        /// <summary>
        /// A value counts as supplied when it is not null. Throws when some, but not all, are.
        /// </summary>
        public static void ThrowInvalidOperationIfSomeButNotAllValuesAreSupplied(object[] values, string messagePrefix)
        {
            var numberSupplied = values.Count(x => x != null);
            // For [1, null, 3], 2 of 3 are supplied, so this throws; all null or none null passes.
            // The prefix is used as given, with no space added.
            if (numberSupplied > 0 && numberSupplied < values.Length)
            {
                throw new InvalidOperationException($"{messagePrefix}{numberSupplied} of {values.Length} values were supplied. Either all or none of them must be supplied.");
            }
        }

        public static void ThrowInvalidOperationIfNotAllTheCorrectLength(string[] names, IList<decimal>[] collections, int expectedLength, string messagePrefix)
        {
            // Names are matched to collections by position, and the check stops at the first
            // collection of the wrong length.
            for (var i = 0; i < collections.Length; i++)
            {
                if (collections[i].Count != expectedLength)
                {
                    throw new InvalidOperationException($"{messagePrefix}{names[i]} has {collections[i].Count} values. Expected {expectedLength}.");
                }
            }
        }

        private static string WithUnits(decimal value, string units)
        {
            // With null or empty units the value is shown alone, without a trailing space.
            return string.IsNullOrEmpty(units) ? value.ToString() : value + " " + units;
        }
    }
}
