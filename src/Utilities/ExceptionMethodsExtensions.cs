using System.Collections.Generic;

namespace TorreVik.Eulear.Utilities
{
    /// <summary>
    /// Extension-syntax forms of the ExceptionMethods checks; each delegates to ExceptionMethods.
    /// </summary>
    public static class ExceptionMethodsExtensions
    {
        public static void ThrowInvalidOperationIfAnyOutOfRange(this IEnumerable<decimal> values, decimal min, decimal max, string units, string messagePrefix)
            => ExceptionMethods.ThrowInvalidOperationIfAnyOutOfRange(values, min, max, units, messagePrefix);
    }
}
