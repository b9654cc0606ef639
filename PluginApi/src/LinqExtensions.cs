/*
 * Provides LINQ-style helpers over any IEnumerable: picking the element with the greatest key,
 * finding the zero-based position of the first match, dropping later elements whose key repeats,
 * and wrapping one value as a sequence. IndexOf delegates to TryGetIndexOf, and both DistinctBy
 * overloads share one deferred iterator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Zalbevan
{
    public static class LinqExtensions
    {
        /// <summary>
        /// Returns the first element with the largest key, or default when the source is empty.
        /// Each element's key is computed once.
        /// </summary>
        public static TSource MaxBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector, IComparer<TKey> comparer = null)
        {
            TSource result = default;

            source.CheckNullArgument(nameof(source));
            selector.CheckNullArgument(nameof(selector));
            comparer = comparer ?? Comparer<TKey>.Default;

            using (var enumerator = source.GetEnumerator())
            {
                if (!enumerator.MoveNext())
                {
                    return result;
                }

                var max = enumerator.Current;
                var maxKey = selector(max);

                while (enumerator.MoveNext())
                {
                    var current = enumerator.Current;
                    var key = selector(current);

                    // Using <= keeps the earlier element on ties: keys 3, 7, 7 return the second
                    // element.
                    if (comparer.Compare(key, maxKey) <= 0)
                    {
                        continue;
                    }

                    max = current;
                    maxKey = key;
                }

                return max;
            }
        }

        public static IEnumerable<T> Yield<T>(this T item)
        {
            yield return item;
        }

        public static int IndexOf<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            if (!TryGetIndexOf(items, predicate, out var result))
            {
                return -1;
            }

            return result;
        }

        public static bool TryGetIndexOf<T>(this IEnumerable<T> items, Func<T, bool> predicate, out Int32 index)
        {
            items.CheckNullArgument(nameof(items));
            predicate.CheckNullArgument(nameof(predicate));

            // Index counts the elements tested so far, so it equals the match's zero-based
            // position. It is set to -1 when nothing matches.
            index = 0;
            foreach (var item in items)
            {
                if (predicate(item))
                {
                    return true;
                }

                index++;
            }

            index = -1;
            return false;
        }

        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            return source.DistinctBy(keySelector, null);
        }
        
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, IEqualityComparer<TKey> comparer)
        {
            source.CheckNullArgument(nameof(source));
            keySelector.CheckNullArgument(nameof(keySelector));

            // Returning a local iterator makes the argument checks run at call time, while the
            // walk itself waits until enumeration.
            return Iterator();

            IEnumerable<TSource> Iterator()
            {
                // A fresh set per enumeration means each pass starts empty, and the first element
                // seen for each key wins.
                var seenKeys = comparer is null ? new HashSet<TKey>() : new HashSet<TKey>(comparer);

                foreach (var element in source)
                {
                    if (seenKeys.Add(keySelector(element)))
                    {
                        yield return element;
                    }
                }
            }
        }
    }
}
