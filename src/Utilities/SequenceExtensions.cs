using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.Utilities
{
    /// <summary>
    /// Extension methods on sequences and collections.
    /// </summary>
    public static class SequenceExtensions
    {
        /// <summary>
        /// Adds every item to the collection, in order.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// Returns exactly length elements: the sequence cut to length, or followed by padValue
        /// until it reaches length.
        /// </summary>
        public static IEnumerable<T> PadOrTruncate<T>(this IEnumerable<T> sequence, int length, T padValue = default(T))
        {
            var count = 0;
            foreach (var item in sequence)
            {
                if (count == length)
                    yield break;
                yield return item;
                count++;
            }
            for (; count < length; count++)
            {
                yield return padValue;
            }
        }

        /// <summary>
        /// Splits the sequence into batches of size elements. The final batch holds what is left,
        /// so it can be shorter; an empty sequence gives no batches.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> sequence, int size)
        {
            var batch = new List<T>(size);
            foreach (var item in sequence)
            {
                batch.Add(item);
                if (batch.Count == size)
                {
                    yield return batch;
                    batch = new List<T>(size);
                }
            }
            if (batch.Count > 0)
                yield return batch;
        }

        public static IEnumerable<TResult> Batch<T, TResult>(this IEnumerable<T> sequence, int size, Func<IEnumerable<T>, TResult> resultSelector)
        {
            return sequence.Batch(size).Select(resultSelector);
        }

        /// <summary>
        /// Combines the elements at the same position; stops at the end of the shorter sequence.
        /// </summary>
        public static IEnumerable<TResult> EulearZip<T1, T2, TResult>(this IEnumerable<T1> first, IEnumerable<T2> second, Func<T1, T2, TResult> resultSelector)
        {
            using (var firstEnumerator = first.GetEnumerator())
            using (var secondEnumerator = second.GetEnumerator())
            {
                while (firstEnumerator.MoveNext() && secondEnumerator.MoveNext())
                {
                    yield return resultSelector(firstEnumerator.Current, secondEnumerator.Current);
                }
            }
        }

        /// <summary>
        /// The elements separated by commas, e.g. 0,1,2,4.
        /// </summary>
        public static string ToCommaString<T>(this IEnumerable<T> sequence)
        {
            return string.Join(",", sequence);
        }

        public static string ToCommaString<T>(this IEnumerable<T> sequence, Func<T, string> format)
        {
            return string.Join(",", sequence.Select(format));
        }

        /// <summary>
        /// Swaps the elements of each pair, so B A D C becomes A B C D. An odd last element stays
        /// where it is.
        /// </summary>
        public static IEnumerable<T> ReversePairs<T>(this IEnumerable<T> sequence)
        {
            using (var enumerator = sequence.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var first = enumerator.Current;
                    if (enumerator.MoveNext())
                        yield return enumerator.Current;
                    yield return first;
                }
            }
        }

        /// <summary>
        /// Applies selector to each element and the one after it; the last element is paired
        /// with last. For example 0,1,2,4 with last 8 gives (0,1), (1,2), (2,4), (4,8).
        /// </summary>
        public static IEnumerable<TResult> SelectConsecutivePairs<T, TResult>(this IEnumerable<T> sequence, T last, Func<T, T, TResult> selector)
        {
            using (var enumerator = sequence.GetEnumerator())
            {
                if (!enumerator.MoveNext())
                    yield break;
                var previous = enumerator.Current;
                while (enumerator.MoveNext())
                {
                    yield return selector(previous, enumerator.Current);
                    previous = enumerator.Current;
                }
                yield return selector(previous, last);
            }
        }

        /// <summary>
        /// Returns the element rotateBy places after element (before it when negative), wrapping
        /// round at either end of the sequence.
        /// </summary>
        public static T RotateElementBy<T>(this IEnumerable<T> sequence, T element, int rotateBy)
        {
            var list = sequence.ToList();
            var index = list.IndexOf(element);
            var rotatedIndex = (index + rotateBy) % list.Count;
            return list[rotatedIndex < 0 ? rotatedIndex + list.Count : rotatedIndex];
        }

        /// <summary>
        /// A sequence holding just the one item.
        /// </summary>
        public static IEnumerable<T> Yield<T>(this T item)
        {
            yield return item;
        }
    }
}
