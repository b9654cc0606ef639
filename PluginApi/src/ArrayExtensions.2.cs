/*
 * Extension helpers for arrays, sequences, lists of enum names and bit arrays, most of which
 * return the input or a default on null instead of throwing. The methods that add or remove items
 * build a new array and return it, so callers must keep the returned reference. Swap, Fill and
 * CopyFrom change their target in place. Several helpers are thin wrappers: GetItem over
 * TryGetItem, ContainsNoCase over IndexOfNoCase, and the shorter AddRange and
 * SequenceEqualInAnyOrder overloads over their full forms. Bad enum names and mismatched bit
 * lengths are reported through Tracer rather than thrown.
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
        #region Array

        public static T[] Add<T>(this T[] array, T item)
        {
            if (array == null)
            {
                return array;
            }
            // Array.Resize replaces only this method's local reference with a larger copy, so the
            // caller's original array keeps its old length and the result must be assigned back.
            Array.Resize(ref array, array.Length + 1);
            array[^1] = item;
            return array;
        }

        /// <summary>
        /// A null list turns into a count of -1, which the full overload treats as nothing to add
        /// and returns the array unchanged.
        /// </summary>
        public static T[] AddRange<T>(this T[] array, List<T> list) => array.AddRange(list, list?.Count ?? -1);
        public static T[] AddRange<T>(this T[] array, List<T> list, Int32 numberOfItemsToAdd)
        {
            if (array == null)
            {
                return array;
            }
            if (numberOfItemsToAdd <= 0)
            {
                return array;
            }
            if (list.IsNullOrEmpty())
            {
                return array;
            }
            var index = array.Length;
            // The first numberOfItemsToAdd items of list are copied after the old end, so the
            // count must not exceed list.Count. For example, [a,b] with 2 items from [x,y,z] gives
            // [a,b,x,y].
            Array.Resize(ref array, array.Length + numberOfItemsToAdd);
            for (var i = 0; i < numberOfItemsToAdd; i += 1)
            {
                array[index] = list[i];
                index += 1;
            }
            return array;
        }

        public static Boolean IsNullOrEmpty<T>(this T[] array) => array == null || array.Length == 0;

        public static T[] EnsureEmpty<T>(this T[] array) => array ?? [];

        /// <summary>
        /// A null array, a negative index or an index past the end all give false with item set to
        /// default.
        /// </summary>
        public static Boolean TryGetItem<T>(this T[] array, Int32 index, out T item)
        {
            if (array == null || index < 0)
            {
                item = default;
                return false;
            }

            if (index < array.Length)
            {
                item = array[index];
                return true;
            }
            item = default;
            return false;
        }

        /// <summary>
        /// A default result cannot tell an out-of-range index apart from a stored default value.
        /// Use TryGetItem when that matters.
        /// </summary>
        public static T GetItem<T>(this T[] array, Int32 index)
        {
            if (!array.TryGetItem(index, out var item))
            {
                return default;
            }

            return item;
        }

        public static void Swap<T>(this T[] bytes, Int32 index1, Int32 index2)
        {
            bytes.CheckNullArgument(nameof(bytes));

            // The indices are not checked here, so an out-of-range index throws from the array
            // access itself.
            var tmp = bytes[index1];
            bytes[index1] = bytes[index2];
            bytes[index2] = tmp;
        }

        /// <summary>
        /// This always builds a new array, even when no item matches the condition.
        /// </summary>
        public static T[] RemoveAll<T>(this T[] array, Func<T, Boolean> condition) => array.Where(a => condition(a) == false).ToArray();
        public static T[] RemoveAt<T>(this T[] array, Int32 index)
        {
            // An invalid index returns the same instance rather than a copy.
            if (array == null || index < 0 || index >= array.Length)
            {
                return array;
            }

            if (array.Length == 0)
            {
                return [];
            }

            if (array.Length == 1 && index == 0)
            {
                return [];
            }

            // The result is built in two copies around the removed slot. For example, length 5 and
            // index 2 copy items 0–1, then copy items 3–4 into positions 2–3.
            var newArray = new T[array.Length - 1];

            if (index > 0)
            {
                Array.Copy(array, 0, newArray, 0, index);
            }

            if (index < array.Length - 1)
            {
                Array.Copy(array, index + 1, newArray, index, array.Length - index - 1);
            }

            return newArray;
        }

        public static T[] Fill<T>(this T[] array, T value)
        {
            // For a null array, array?.Length is null and the comparison is false, so the loop is
            // skipped and null is returned.
            for (var i = 0; i < array?.Length; i += 1)
            {
                array[i] = value;
            }

            return array;
        }

        public static T[] SubArray<T>(this T[] array, Int32 startIndex)
        {
            // Null and empty arrays are returned before startIndex is validated, so even a
            // negative start does not throw for them.
            if (array == null || array.Length == 0)
            {
                return array;
            }

            ArgumentOutOfRangeException.ThrowIfNegative(startIndex);

            var arrayLength = array.Length;

            if (startIndex > arrayLength)
            {
                throw new ArgumentOutOfRangeException(nameof(startIndex));
            }

            if (startIndex == arrayLength)
            {
                return [];
            }

            // A start of 0 returns the same instance, so writes to the result also reach the
            // source. For example, length 5 and start 2 instead copy 3 items.
            if (startIndex == 0)
            {
                return array;
            }

            var subLength = arrayLength - startIndex;
            var subArray = new T[subLength];
            Array.Copy(array, startIndex, subArray, 0, subLength);
            return subArray;
        }

        public static T[] SubArray<T>(this T[] array, Int32 startIndex, Int32 length)
        {
            if (array == null || array.Length == 0)
            {
                return array;
            }
            ArgumentOutOfRangeException.ThrowIfNegative(startIndex);

            ArgumentOutOfRangeException.ThrowIfNegative(length);

            var arrayLength = array.Length;

            if (startIndex > arrayLength)
            {
                throw new ArgumentOutOfRangeException(nameof(startIndex));
            }

            // The requested range must end within the array. For example, length 5 allows start 1
            // with length 4 (1+4=5) but rejects start 2 with length 4.
            if (startIndex + length > arrayLength)
            {
                throw new ArgumentOutOfRangeException(nameof(length));
            }

            if (length == 0)
            {
                return [];
            }

            // A request for the whole array returns the same instance rather than a copy.
            if (startIndex == 0 && length == arrayLength)
            {
                return array;
            }

            var subArray = new T[length];
            Array.Copy(array, startIndex, subArray, 0, length);
            return subArray;
        }

        /// <summary>
        /// Throws an exception if the value is null or the array is empty
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public static T[] CheckNullOrEmptyArgument<T>(this T[] value, String parameterName)
        {
            if (value.CheckNullArgument(parameterName).IsNullOrEmpty())
            {
                throw new ArgumentException("The value '" + parameterName + "' cannot be an empty array.", parameterName);
            }

            return value;
        }

        public static Boolean ContainsNoCase(this String[] array, String stringToFind) => array.IndexOfNoCase(stringToFind) != -1;

        /// <summary>
        /// The result is -1 both for a null array and when no entry matches.
        /// </summary>
        public static Int32 IndexOfNoCase(this String[] array, String stringToFind)
        {
            if (array == null)
            {
                return -1;
            }
            return Array.FindIndex(array, a => a.EqualsNoCase(stringToFind));
        }

        public static Boolean SequenceEqualInAnyOrder<T>(this IEnumerable<T> list1, IEnumerable<T> list2, IEqualityComparer<T> comparer)
        {
            if (list1 == null && list2 == null)
            {
                return true;
            }
            if (list1 == null || list2 == null)
            {
                return false;
            }
            // Each item of the first side is matched to one equal item of the second side using
            // the comparer, and null means default equality.
            var equality = comparer ?? EqualityComparer<T>.Default;
            // Working from a copy lets matched items be removed one by one, so duplicates must
            // appear equally often on both sides. For example, [a,a,b] against [a,b,b] fails on
            // the second a. The repeated linear searches make the cost quadratic.
            var remaining = list2.ToList();
            foreach (var item in list1)
            {
                var index = remaining.FindIndex(a => equality.Equals(a, item));
                if (index < 0)
                {
                    return false;
                }
                remaining.RemoveAt(index);
            }
            // Any unmatched leftover on the second side means it held extra items.
            return remaining.Count == 0;
        }

        public static Boolean SequenceEqualInAnyOrder<T>(this IEnumerable<T> list1, IEnumerable<T> list2) => list1.SequenceEqualInAnyOrder(list2, null);
        public static Boolean SequenceEqualInAnyOrderNoCase(this IEnumerable<String> list1, IEnumerable<String> list2) => list1.SequenceEqualInAnyOrder(list2, StringExtensions.StringComparerNoCase);
        #endregion

        #region Enum

        public static Boolean TryConvertToFlagsEnum<T>(this IEnumerable<String> strings, out T flagsEnum) where T : struct, System.Enum
        {
            // The combination is kept in Int64 so any underlying enum type fits. For example, names
            // worth 1 and 4 give 5.
            var returnValue = 0L;

            // Conversion stops at the first unknown name and sets the output to default. An empty
            // sequence yields the zero value of the enum.
            foreach (var s in strings)
            {
                if (!EnumExtensions.TryGetEnumValue<T>(s, out var enumVal))
                {
                    Tracer.Error($"Value '{s}' of ActionEditor bindable parameter {typeof(T).Name} is not a valid enum value.");
                    flagsEnum = default;
                    return false;
                }
                returnValue |= Convert.ToInt64(enumVal);
            }

            // Enum.ToObject turns the combined bits back into T, including combinations that match
            // no single named member.
            flagsEnum = (T)Enum.ToObject(typeof(T), returnValue);
            return true;
        }

        #endregion

        #region BitArray
        public static String ToBitString(this BitArray bitArray)
        {
            if (bitArray == null)
            {
                return null;
            }
            var builder = new StringBuilder();
            // Bits are written in index order, so index 0 comes first. For example,
            // [true,false,true] gives "101".
            foreach (Boolean bit in bitArray)
            {
                builder.Append(bit ? "1" : "0");
            }
            return builder.ToString();
        }

        public static void CopyFrom(this BitArray bitArray1, BitArray bitArray2)
        {
            // A null source or target is ignored without any report, unlike a length mismatch.
            if (bitArray1 is null || bitArray2 is null)
            {
                return;
            }

            if (bitArray1.Count != bitArray2.Count)
            {
                Tracer.Error($"The lengths of the two arrays do not match. This should not happen ({bitArray1.Count}, {bitArray2.Count}).");
                return;
            }

            // Copying bit by bit keeps bitArray1's own instance, so other holders of that
            // reference see the new values.
            for (var i = 0; i < bitArray1.Count; i += 1)
            {
                bitArray1[i] = bitArray2[i];
            }
        }
        #endregion
    }
}
