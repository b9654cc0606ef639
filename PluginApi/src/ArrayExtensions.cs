/*
 * Extension helpers that treat fixed arrays like small lists, string arrays as case-insensitive
 * lookups, and bit arrays as printable or copyable values. Methods that change an array's length
 * build or resize a new array, so callers must keep the returned reference rather than the one
 * they passed in. Null input is mostly handed back as is instead of throwing. Failed enum-name
 * conversion and mismatched bit array sizes are reported through Tracer.Error and a false or no-op
 * result, not an exception.
 */
namespace Zalbevan
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public static class ArrayExtensions
    {
        // Array extensions

        public static T[] Add<T>(this T[] array, T item)
        {
            // A null array stays null rather than becoming a one-item array.
            if (array == null)
            {
                return array;
            }

            // Array.Resize allocates a larger array and rebinds only this local parameter, which
            // is why the result is returned.
            Array.Resize(ref array, array.Length + 1);
            array[array.Length - 1] = item;

            return array;
        }

        /// <summary>
        /// A null list yields a count of -1, but the inner guard returns before the count is ever
        /// used.
        /// </summary>
        public static T[] AddRange<T>(this T[] array, List<T> list)
            => array.AddRange(list, list?.Count ?? -1);

        /// <summary>
        /// Copies the first numberOfItemsToAdd items of list onto the end, so the count should not
        /// exceed list.Count. For example, an array of 2 items with a 3-item list and a count of 2
        /// becomes 4 long, with list[0] and list[1] at indexes 2 and 3. A zero or negative count
        /// returns the array unchanged.
        /// </summary>
        public static T[] AddRange<T>(this T[] array, List<T> list, int numberOfItemsToAdd)
        {
            if ((array == null) || list.IsNullOrEmpty())
            {
                return array;
            }

            if (numberOfItemsToAdd > 0)
            {
                var startIndex = array.Length;
                Array.Resize(ref array, array.Length + numberOfItemsToAdd);

                for (var i = 0; i < numberOfItemsToAdd; i++)
                {
                    array[startIndex] = list[i];
                    startIndex++;
                }
            }

            return array;
        }

        public static Boolean IsNullOrEmpty<T>(this T[] array) => (array == null) || (array.Length == 0);

        /// <summary>
        /// Returns the shared empty array for null, so callers can enumerate the result without a
        /// null check.
        /// </summary>
        public static T[] EnsureEmpty<T>(this T[] array) => array != null ? array : Array.Empty<T>();

        public static Boolean TryGetItem<T>(this T[] array, Int32 index, out T item)
        {
            if ((array == null) ||
                (index < 0))
            {
                item = default;
                return false;
            }

            // The index was already checked for negative values, so only the upper bound remains.
            if (index < array.Length)
            {
                item = array[index];
                return true;
            }

            item = default;
            return false;
        }

        /// <summary>
        /// Returns default(T) for a null array or an out-of-range index, so a stored default value
        /// cannot be told apart from a missing item.
        /// </summary>
        public static T GetItem<T>(this T[] array, Int32 index)
        {
            _ = array.TryGetItem(index, out var item);
            return item;
        }

        public static void Swap<T>(this T[] bytes, Int32 index1, Int32 index2)
        {
            ObjectExtensions.CheckNullArgument(bytes);

            // An index outside the array throws IndexOutOfRangeException on these accesses. Equal
            // indexes leave the array unchanged.
            var tmp = bytes[index1];
            bytes[index1] = bytes[index2];
            bytes[index2] = tmp;
        }

        /// <summary>
        /// Always builds a new array, even when nothing matches. A null array makes Where throw
        /// ArgumentNullException.
        /// </summary>
        public static T[] RemoveAll<T>(this T[] array, Func<T, Boolean> condition) => array.Where(a => condition(a) == false).ToArray();

        /// <summary>
        /// Returns the array unchanged for a null array or an out-of-range index, so no exception
        /// is thrown.
        /// </summary>
        public static T[] RemoveAt<T>(this T[] array, Int32 index)
        {
            if (array == null || index < 0)
            {
                return array;
            }

            if (index < array.Length)
            {
                if (array.Length == 0)
                {
                    return Array.Empty<T>();
                }

                if (array.Length == 1 && index == 0)
                {
                    return Array.Empty<T>();
                }

                // Removing index 1 from [a,b,c,d] copies [a], then copies 2 items starting at
                // source index 2 into result index 1, giving [a,c,d].
                var result = new T[array.Length - 1];

                if (index > 0)
                {
                    Array.Copy(array, 0, result, 0, index);
                }

                if (index < (array.Length - 1))
                {
                    Array.Copy(array, index + 1, result, index, (array.Length - index) - 1);
                }

                return result;
            }

            return array;
        }

        public static T[] Fill<T>(this T[] array, T value)
        {
            // When array is null, the lifted comparison is false, so the loop never runs and null
            // is returned. Otherwise the array is filled in place.
            for (var i = 0; i < array?.Length; i++)
            {
                array[i] = value;
            }

            return array;
        }

        public static T[] SubArray<T>(this T[] array, Int32 startIndex)
        {
            // Null and empty arrays are returned before any index check, so even a negative
            // startIndex does not throw for them.
            if ((array == null) || (array.Length == 0))
            {
                return array;
            }

            ArgumentOutOfRangeException.ThrowIfNegative(startIndex, nameof(startIndex));

            Int32 arrayLength;

            arrayLength = array.Length;

            if (startIndex > arrayLength)
            {
                throw new ArgumentOutOfRangeException(nameof(startIndex));
            }

            if (startIndex == arrayLength)
            {
                return Array.Empty<T>();
            }

            // Returns the same instance, not a copy, so writes to the result also change the
            // source.
            if (startIndex == 0)
            {
                return array;
            }

            // For a 5-item array and a startIndex of 2, the remaining 3 items are copied.
            var length = arrayLength - startIndex;
            var result = new T[length];

            Array.Copy(array, startIndex, result, 0, length);

            return result;
        }

        public static T[] SubArray<T>(this T[] array, Int32 startIndex, Int32 length)
        {
            if ((array == null) || (array.Length == 0))
            {
                return array;
            }

            ArgumentOutOfRangeException.ThrowIfNegative(startIndex, nameof(startIndex));

            Int32 arrayLength;

            ArgumentOutOfRangeException.ThrowIfNegative(length, nameof(length));
            arrayLength = array.Length;

            if (startIndex > arrayLength)
            {
                throw new ArgumentOutOfRangeException(nameof(startIndex));
            }

            // With 5 items, start 1 and length 3 take items 1 to 3, while start 3 and length 3
            // reach 6, which is past 5, and throw for length.
            if (startIndex + length > arrayLength)
            {
                throw new ArgumentOutOfRangeException(nameof(length));
            }

            if (length == 0)
            {
                return Array.Empty<T>();
            }

            // Asking for the whole range returns the source instance itself rather than a copy.
            if (startIndex == 0 && length == arrayLength)
            {
                return array;
            }

            var result = new T[length];
            Array.Copy(array, startIndex, result, 0, length);

            return result;
        }

        /// <summary>
        /// Returns the same array so the check can be chained inline.
        /// </summary>
        public static T[] CheckNullOrEmptyArgument<T>(this T[] value, String parameterName)
        {
            if (value.CheckNullArgument(parameterName).IsNullOrEmpty())
            {
                throw new ArgumentException("'" + parameterName + "' array must contain at least one element!", parameterName);
            }

            return value;
        }

        // String array extensions

        public static Boolean ContainsNoCase(this String[] array, String stringToFind) => array.IndexOfNoCase(stringToFind) < 0 ? false : true;

        /// <summary>
        /// Array.FindIndex returns -1 when no element matches, which ContainsNoCase reads as not
        /// found.
        /// </summary>
        public static Int32 IndexOfNoCase(this String[] array, String stringToFind)
        {
            return array != null
                ? Array.FindIndex(array, a => a.EqualsNoCase(stringToFind))
                : -1;
        }

        // Generic collection extensions

        public static Boolean SequenceEqualInAnyOrder<T>(this IEnumerable<T> list1, IEnumerable<T> list2, IEqualityComparer<T> comparer) =>
            list1 is null
                ? list2 is null
                : list2 is not null
                    ? list1.MatchEachInAnyOrder(list2.ToList(), comparer ?? EqualityComparer<T>.Default)
                    : false;

        private static Boolean MatchEachInAnyOrder<T>(this IEnumerable<T> list1, List<T> remaining, IEqualityComparer<T> equality)
        {
            foreach (var item in list1)
            {
                var index = remaining.FindIndex(a => equality.Equals(a, item));
                if (index < 0)
                {
                    return false;
                }
                remaining.RemoveAt(index);
            }
            return remaining.Count == 0;
        }

        /// <summary>
        /// Each item of the first sequence is matched to one equal item of the second, so
        /// duplicates count: [1,1,2] does not match [1,2,2]. A null comparer means default equality.
        /// </summary>
        public static Boolean SequenceEqualInAnyOrder<T>(this IEnumerable<T> list1, IEnumerable<T> list2) => list1.SequenceEqualInAnyOrder(list2, null);

        public static Boolean SequenceEqualInAnyOrderNoCase(this IEnumerable<String> list1, IEnumerable<String> list2) => list1.SequenceEqualInAnyOrder(list2, StringExtensions.StringComparerNoCase);

        /// <summary>
        /// An empty sequence succeeds with a zero value. Each value is widened to Int64 before it
        /// is OR-ed in, so the combination works for any underlying enum type.
        /// </summary>
        public static Boolean TryConvertToFlagsEnum<T>(this IEnumerable<String> strings, out T flagsEnum)
            where T : struct, Enum
        {
            T item;
            var enumValue = 0L;

            foreach (var s in strings)
            {
                // The first unknown name stops the conversion, logs it, and returns false with
                // flagsEnum set to default.
                if (!s.TryGetEnumValue(out item))
                {
                    flagsEnum = default;
                    Tracer.Error($"Failed to convert '{s}' to one of '{typeof(T).Name}' enum values!");
                    return false;
                }

                enumValue |= Convert.ToInt64(item);
            }

            flagsEnum = (T)Enum.ToObject(typeof(T), enumValue);
            return true;
        }

        // BitArray extensions

        public static String ToBitString(this BitArray bitArray)
        {
            if (bitArray == null)
            {
                return null;
            }

            var bitStringBuilder = new StringBuilder();
            // Bit 0 comes first, so bits {true,false,false} give "100".
            foreach (Boolean bit in bitArray)
            {
                bitStringBuilder.Append(bit ? "1" : "0");
            }

            return bitStringBuilder.ToString();
        }

        public static void CopyFrom(this BitArray bitArray1, BitArray bitArray2)
        {
            if (bitArray1 == null || bitArray2 == null)
            {
                return;
            }

            // On a size mismatch the error is logged and the target is left untouched.
            if (bitArray1.Count != bitArray2.Count)
            {
                Tracer.Error($"Cannot copy from one bit array to another. Arrays sizes must match! {bitArray1.Count} != {bitArray2.Count}");
                return;
            }

            // Copies into bitArray1 from bitArray2, so the first argument is the one that changes.
            for (var i = 0; i < bitArray1.Count; i++)
            {
                bitArray1[i] = bitArray2[i];
            }
        }
    }
}
