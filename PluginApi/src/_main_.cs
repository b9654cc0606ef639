/*
 * Provides general-purpose helpers: a byte buffer with little-endian integer access and a cursor,
 * a codec that packs up to four strings into one with a separator, a command-line parser, shared
 * name constants, and lock-protected queues. ByteArray wraps one array, and all of its readers and
 * writers share that array. Its static Try methods pass file, Base64 or assembly resource bytes
 * through TryCreateFromArray, and they log failures through Tracer instead of throwing. The two
 * queue classes run every operation, reads included, under the write side of a non-recursive
 * ReaderWriterLockSlim, so callbacks that run inside the lock must not call back into the same
 * queue.
 */
using Zalbevan;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zalbevan
{
    /// <summary>
    /// Buffer over a single byte array with two styles of access: indexed reads and writes at an
    /// explicit position, and sequential ones that start at Position and advance it by the value's
    /// width. Multi-byte values are stored little-endian.
    /// </summary>
    public class ByteArray
    {
        /// <summary>
        /// Never reassigned after construction; every constructor leaves it non-null, mapping null
        /// input to an empty array.
        /// </summary>
        private readonly Byte[] _data;

        /// <summary>
        /// Cursor for the sequential Read/Write methods; it starts at 0 and is never checked
        /// against Length, so an out-of-range value only fails on the next access.
        /// </summary>
        private Int32 _position;

        /// <summary>
        /// Creates a zero-filled buffer of the given size; a negative length throws.
        /// </summary>
        public ByteArray(Int32 length)
        {
            this._data = new Byte[length];
        }

        public ByteArray(Byte[] bytes)
        {
            // Wraps the caller's array without copying, so later changes on either side are seen
            // by the other.
            this._data = bytes ?? Array.Empty<Byte>();
        }

        /// <summary>
        /// Copies only when makeCopy is true and the input is non-empty; otherwise it shares the
        /// array, like the single-argument constructor.
        /// </summary>
        public ByteArray(Byte[] bytes, Boolean makeCopy = false)
        {
            if (!makeCopy || bytes == null || bytes.Length == 0)
            {
                this._data = bytes ?? Array.Empty<Byte>();
            }
            else
            {
                this._data = new Byte[bytes.Length];
                bytes.CopyTo(this._data, 0);
            }
        }

        /// <summary>
        /// Returns the backing array itself, not a copy.
        /// </summary>
        public Byte[] ToArray()
            => this._data;

        public String ToBase64String()
            => this._data.ToBase64String();

        /// <summary>
        /// The stream is built over the backing array, so it reads the same bytes rather than a
        /// snapshot.
        /// </summary>
        public System.IO.Stream ToStream()
            => new System.IO.MemoryStream(this._data);

        /// <summary>
        /// Returns false without touching the file system when there is no data; otherwise the
        /// result comes from IoHelpers.WriteBinaryFile.
        /// </summary>
        public Boolean ToFile(String filePath)
            => this._data != null ? IoHelpers.WriteBinaryFile(filePath, this._data) : false;

        public Int32 Length
            => this._data.Length;

        public void CopyTo(Byte[] target)
            => this.CopyTo(target, 0);

        // Copy from position (0)
        public void CopyTo(Byte[] target, Int32 index)
            => this._data.CopyTo(target, index);

        /// <summary>
        /// Bounds come from the array: an index outside 0..Length-1 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public Byte this[Int32 position]
        {
            get => this._data[position];
            set => this._data[position] = value;
        }

        public Byte Read8(Int32 position)
            => this[position];

        public UInt16 Read16(Int32 position)
            => (UInt16)this.Read(position, 2);

        public UInt32 Read32(Int32 position)
            => (UInt32)this.Read(position, 4);

        public UInt64 Read64(Int32 position)
            => this.Read(position, 8);

        /// <summary>
        /// Builds the value from count bytes starting at pos, least significant first: each byte is
        /// shifted left by 8 times its offset and ORed in. For bytes 0x34, 0x12 at pos, count 2
        /// gives 0x1234. The shift is at most 56 for count 8, so the mask with 255 leaves it
        /// unchanged. Reading past the end throws partway through the loop, and nothing is
        /// returned.
        /// </summary>
        private UInt64 Read(Int32 pos, Int32 count)
        {
            var shift = 0;
            var result = (UInt64)0;

            for (var i = 0; i < count; i++)
            {
                result |= (UInt64)this._data[pos] << (shift & 255);
                pos++;
                shift += 8;
            }

            return result;
        }

        public void Write8(Int32 position, Byte value)
            => this[position] = value;

        public void Write16(Int32 position, UInt16 value)
            => this.Write(position, 2, value);

        public void Write32(Int32 position, UInt32 value)
            => this.Write(position, 4, value);

        public void Write64(Int32 position, UInt64 value)
            => this.Write(position, 8, value);

        /// <summary>
        /// Mirror of Read: byte i receives bits 8*i to 8*i+7 of value, so Write16(0, 0x1234) stores
        /// 0x34 and then 0x12. Bits above count bytes are dropped. If the range runs past the end,
        /// the bytes before the end are already written when the exception is thrown.
        /// </summary>
        private void Write(Int32 pos, Int32 count, UInt64 value)
        {
            var shift = 0;

            for (var i = 0; i < count; i++)
            {
                this._data[pos] = (Byte)((value >> (shift & 255)) & 255);
                pos++;
                shift += 8;
            }
        }

        public Int32 Position
        {
            get => this._position;
            set => this._position = value;
        }

        public Byte Read8()
            => (Byte)this.ReadAndAdvance(1);

        public UInt16 Read16()
            => (UInt16)this.ReadAndAdvance(2);

        public UInt32 Read32()
            => (UInt32)this.ReadAndAdvance(4);

        public UInt64 Read64()
            => this.ReadAndAdvance(8);

        /// <summary>
        /// Position moves only after Read returns, so a read that throws leaves the cursor where it
        /// was. Example: with Position 4 and count 2, it reads bytes 4 and 5 and leaves Position at
        /// 6.
        /// </summary>
        public UInt64 ReadAndAdvance(Int32 count)
        {
            var result = this.Read(this.Position, count);
            this.Position += count;
            return result;
        }

        public void Write8(Byte value)
            => this.WriteAndAdvance(1, value);

        public void Write16(UInt16 value)
            => this.WriteAndAdvance(2, value);

        public void Write32(UInt32 value)
            => this.WriteAndAdvance(4, value);

        public void Write64(UInt64 value)
            => this.WriteAndAdvance(8, value);

        /// <summary>
        /// Same order as ReadAndAdvance: the cursor moves only if Write finishes. A Write that
        /// fails may already have changed some bytes.
        /// </summary>
        private void WriteAndAdvance(Int32 count, UInt64 value)
        {
            this.Write(this.Position, count, value);
            this.Position += count;
        }

        public void Fill(Byte value)
            => this._data.Fill(value);

        public void Xor(Byte xorMask)
            => this._data.Xor(xorMask);

        /// <summary>
        /// Returns null instead of a buffer when bytes is null; a non-null array, even an empty
        /// one, is wrapped without copying.
        /// </summary>
        public static ByteArray FromArray(Byte[] bytes)
            => ByteArray.TryCreateFromArray(bytes, out var arr) ? arr : null;

        public static Boolean TryCreateFromArray(Byte[] bytes, out ByteArray byteArray)
        {
            // new ByteArray(bytes) binds to the single-argument constructor, which shares the
            // array.
            byteArray = bytes == null ? null : new ByteArray(bytes);
            return byteArray != null;
        }

        #region File

        public static ByteArray FromFile(String filePath)
            => ByteArray.TryCreateFromFile(filePath, out var byteArray) ? byteArray : null;

        /// <summary>
        /// Succeeds only if IoHelpers.ReadBinaryFile yields a non-null array.
        /// </summary>
        public static Boolean TryCreateFromFile(String filePath, out ByteArray byteArray)
            => ByteArray.TryCreateFromArray(IoHelpers.ReadBinaryFile(filePath), out byteArray);

        #endregion

        #region Base64 string

        public static ByteArray FromBase64String(String base64String)
            => ByteArray.TryCreateFromBase64String(base64String, out var byteArray) ? byteArray : null;

        /// <summary>
        /// Convert.FromBase64String throws on null or malformed input; the catch turns that into a
        /// false result with byteArray null. The log records only the input's length, not its
        /// content.
        /// </summary>
        public static Boolean TryCreateFromBase64String(String base64String, out ByteArray byteArray)
        {
            try
            {
                return ByteArray.TryCreateFromArray(Convert.FromBase64String(base64String), out byteArray);
            }
            catch (Exception x)
            {
                Tracer.Error(x, $"Base64 decode failed ({base64String?.Length} chars)");
            }

            byteArray = null;
            return false;
        }

        #endregion

        #region Resource

        public static ByteArray FromResource(System.Reflection.Assembly assembly, String filePath)
            => ByteArray.TryCreateFromResource(assembly, filePath, out var byteArray) ? byteArray : null;

        /// <summary>
        /// filePath is replaced by the result of FindFile before reading. The log message therefore
        /// shows the resolved name if that step succeeded, and the name passed in otherwise. Any
        /// exception from either call yields false and a null byteArray.
        /// </summary>
        public static Boolean TryCreateFromResource(System.Reflection.Assembly assembly, String filePath, out ByteArray byteArray)
        {
            try
            {
                filePath = assembly.FindFile(filePath);
                return ByteArray.TryCreateFromArray(assembly.ReadBinaryFile(filePath), out byteArray);
            }
            catch (Exception x)
            {
                Tracer.Error(x, $"FromAssemblyResource failed ({filePath})");
            }

            byteArray = null;
            return false;
        }

        #endregion
    }
    

    /// <summary>
    /// Packs up to four strings into one using Separator and splits them back. Before joining,
    /// every occurrence of Separator in a part is swapped for SeparatorReplacement, and it is
    /// swapped back after splitting, so a part containing "___" does not create an extra split.
    /// </summary>
    public class CombinedString
    {
        public const String Separator = "___";
        public const String SeparatorReplacement = "#¤%&+?";

        private readonly String _string1;
        private readonly String _string2;
        private readonly String _string3;
        private readonly String _string4;

        /// <summary>
        /// Number of parts found when parsing; 0 when the input was null or empty.
        /// </summary>
        private readonly Int32 _partsCount;

        public String String1 => this._string1;

        public String String2 => this._string2;

        public String String3 => this._string3;

        public String String4 => this._string4;

        public Int32 PartsCount => this._partsCount;

        public CombinedString(String actionString)
            : this(actionString, false)
        {
        }

        public CombinedString(String actionString, Boolean allowEmptyParts)
        {
            // Leaves all four strings null and PartsCount at 0.
            if (String.IsNullOrEmpty(actionString))
            {
                return;
            }

            // StringSplitOptions.None keeps empty entries, so positions stay aligned: "a______c"
            // splits into "a", "", "c".
            var list = actionString.Split(CombinedString.Separator, StringSplitOptions.None);

            this._string1 = CombinedString.Unescape(list, 0);
            this._string2 = CombinedString.Unescape(list, 1);
            this._string3 = CombinedString.Unescape(list, 2);
            this._string4 = CombinedString.Unescape(list, 3);

            // With allowEmptyParts, the count is the raw number of split entries, which can exceed
            // four even though only four are kept. Otherwise it is one more than the position of
            // the last string that Unescape left non-null: "a___b" gives 2.
            if (allowEmptyParts)
            {
                this._partsCount = list.Length;
            }
            else
            {
                this._partsCount = this.String4 != null ? 4 :
                                       this.String3 != null ? 3 :
                                       this.String2 != null ? 2 :
                                       this.String1 != null ? 1 : 0;
            }
        }

        /// <summary>
        /// Omits the separator when the second part is null or empty, so GetString("x", "") returns
        /// just the escaped "x", which parses back as one part.
        /// </summary>
        public static String GetString(String string1, String string2)
        {
            if (String.IsNullOrEmpty(string2))
            {
                return CombinedString.Escape(string1);
            }
            return CombinedString.Combine(string1, string2);
        }

        /// <summary>
        /// Drops empty trailing parts one at a time through the shorter overloads: GetString("a",
        /// "b", "", "") ends at Combine("a", "b"), which gives "a___b". An empty part in the middle
        /// is kept, because each step tests only the last part.
        /// </summary>
        public static String GetString(String string1, String string2, String string3)
        {
            if (String.IsNullOrEmpty(string3))
            {
                return CombinedString.GetString(string1, string2);
            }
            return CombinedString.Combine(string1, string2, string3);
        }

        public static String GetString(String string1, String string2, String string3, String string4)
        {
            if (String.IsNullOrEmpty(string4))
            {
                return CombinedString.GetString(string1, string2, string3);
            }
            return CombinedString.Combine(string1, string2, string3, string4);
        }

        /// <summary>
        /// String.Join writes null parts as empty strings. Combine("a", "b___c") gives
        /// "a___b#¤%&amp;+?c", which still splits into two parts.
        /// </summary>
        public static String Combine(params String[] substrings)
            => String.Join(CombinedString.Separator, substrings.Select(a => CombinedString.Escape(a)));

        private static String Escape(String a)
            => a?.Replace(CombinedString.Separator, CombinedString.SeparatorReplacement);

        private static String Unescape(String a)
            => a?.Replace(CombinedString.SeparatorReplacement, CombinedString.Separator);

        /// <summary>
        /// Returns null when the index lies beyond the split entries; otherwise the entry is
        /// unescaped and passed through NullIfEmpty.
        /// </summary>
        private static String Unescape(String[] a, Int32 b)
            => a != null && a.Length > b ? CombinedString.Unescape(a[b]).NullIfEmpty() : null;
    }
    

    /// <summary>
    /// Splits arguments into one optional leading command and a set of dash-prefixed options, each
    /// with or without a value.
    /// </summary>
    public class CommandLine
    {
        private readonly DictionaryNoCase<String> _options;
        private readonly String _command;

        public String Command => this._command;

        public Boolean HasCommand => !String.IsNullOrEmpty(this.Command);

        public Boolean HasOption(String optionName)
            => this._options.ContainsKey(optionName);

        public Boolean OptionHasValue(String optionName)
            => this.GetOptionValue(optionName) != null;

        public String GetOptionValue(String optionName)
            => this._options.TryGetValue(optionName, out var value) ? value : null;

        /// <summary>
        /// Environment.GetCommandLineArgs puts the program name first, so that element is what the
        /// command check below sees.
        /// </summary>
        public CommandLine()
            : this(Environment.GetCommandLineArgs())
        {
        }

        public CommandLine(String[] args)
        {
            this._options = new DictionaryNoCase<String>();

            // Checks the first character only, and an empty string is not an option. The leading
            // command is tested untrimmed, while the option loop tests the trimmed text.
            Boolean StartWithDash(String a) => a.Length > 0 && a[0] == '-';

            var i1 = 0;

            // The first entry in the command line args - if not an option - is the command
            if (args.Length != 0 && !StartWithDash(args[0]))
            {
                // The command is stored trimmed and lower-cased, so " Build " gives Command
                // "build".
                this._command = args[0].Trim().ToLower();
                i1++;
            }

            // After the command, arguments without a leading dash are skipped, so a bare value
            // following an option is not attached to it.
            for (; i1 < args.Length; i1++)
            {
                var arg = args[i1].Trim();

                if (!StartWithDash(arg))
                {
                    continue;
                }

                // Check if there's an '=' in the parameter value. If it is, it is a name-value pair
                // otherwise it's just a name only
                var i2 = arg.IndexOf('=');

                // Index 0 holds the dash, so any '=' gives i2 of at least 1. The name is
                // everything between the dash and the first '=', and the value is everything after
                // it. "-port=8080" stores port with "8080"; "-x=" stores an empty string, which
                // OptionHasValue treats as a value.
                if (i2 > 0)
                {
                    // Process options in the form of -[option]=[value]
                    var name = arg.Substring(1, i2 - 1).Trim();
                    var value = arg.Substring(i2 + 1).Trim();
                    this._options[name] = value;
                }
                else
                {
                    // A name-only option maps to null, so HasOption is true but OptionHasValue is
                    // false. For a repeated option the indexer overwrites, so the last occurrence
                    // wins.
                    var name = arg.Substring(1).Trim();
                    this._options[name] = null;
                }
            }
        }
    }
    

    public static class CommonStrings
    {
        public static readonly String GenericPluginName       = "GenericPlugin";
        public static readonly String DefaultImageLibraryName = "Images";
        public static readonly String ResetPrefix             = "Reset";
        public static readonly String EmptyGroupDisplayName   = "Unnamed";
        public static readonly String SubgroupSeparator       = " - ";

        public static readonly String ZalbevanProcessName      = "zalbevan.exe";
        public static readonly String ZalbevanBundleIdentifier = "com.zalbevan.zalbevanconfigurationtool";
        public static readonly String PluginApiAssemblyName     = "PluginApi.dll";
        public static readonly String ZalbevanServiceAssemblyName     = "ZalbevanConfigurationService.dll";
        public static readonly String ZalbevanSharedAssemblyName       = "Zalbevan.Core.Shared.dll";

        public static readonly String DefaultProfileFileName = "Zalbevan Default Profile.lp5";

        /// <summary>
        /// Strips every leading copy of ResetPrefix that StartsWithNoCase detects and then adds
        /// exactly one, so "ResetResetVolume" and "Volume" both give "ResetVolume".
        /// </summary>
        public static String MakeResetDisplayName(String displayName)
        {
            while (StringExtensions.StartsWithNoCase(displayName, CommonStrings.ResetPrefix))
            {
                displayName = displayName?.Substring(CommonStrings.ResetPrefix.Length);
            }

            return CommonStrings.ResetPrefix + displayName;
        }
    }

    /// <summary>
    /// Concurrent dictionary whose constructors all pass StringExtensions.StringComparerNoCase as
    /// the key comparer. In the copy constructor, two source keys that this comparer treats as
    /// equal make the copy throw.
    /// </summary>
    public class ConcurrentDictionaryNoCase<TValue> : System.Collections.Concurrent.ConcurrentDictionary<String, TValue>
    {
        public ConcurrentDictionaryNoCase()
            : base(StringExtensions.StringComparerNoCase)
        {
        }

        public ConcurrentDictionaryNoCase(Int32 concurrencyLevel, Int32 capacity)
            : base(concurrencyLevel, capacity, StringExtensions.StringComparerNoCase)
        {
        }

        public ConcurrentDictionaryNoCase(IDictionary<String, TValue> dictionary)
            : base(dictionary, StringExtensions.StringComparerNoCase)
        {
        }
    }
    

    /// <summary>
    /// Queue backed by a List&lt;T&gt; that also allows insertion at the head, bulk removal by
    /// predicate and custom edits, all under the lock. Dequeuing removes index 0, which shifts
    /// every remaining item.
    /// </summary>
    public sealed class ConcurrentQueueEx<T> : IDisposable
    {
        private readonly List<T> _list;
        /// <summary>
        /// Only the write lock is ever taken, so every call runs exclusively. With NoRecursion,
        /// re-entering from the same thread throws LockRecursionException.
        /// </summary>
        private readonly System.Threading.ReaderWriterLockSlim _lock;

        public ConcurrentQueueEx()
        {
            this._lock = new System.Threading.ReaderWriterLockSlim(System.Threading.LockRecursionPolicy.NoRecursion);
            this._list = new List<T>();
        }

        /// <summary>
        /// After Dispose the lock is unusable, so any further call fails with an exception.
        /// </summary>
        public void Dispose()
            => this._lock.Dispose();

        public void Clear()
        {
            try
            {
                this._lock.EnterWriteLock();

                this._list.Clear();
            }
            finally
            {
                this._lock.ExitWriteLock();
            }
        }

        public void Enqueue(T item)
        {
            try
            {
                this._lock.EnterWriteLock();

                this._list.Add(item);
            }
            finally
            {
                this._lock.ExitWriteLock();
            }
        }

        public void AddToHead(T item)
        {
            try
            {
                this._lock.EnterWriteLock();

                this._list.Insert(0, item);
            }
            finally
            {
                this._lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// The while body returns on its first pass, so it acts as an if: the oldest item is taken
        /// when one exists; otherwise item is default and the result is false.
        /// </summary>
        public Boolean TryDequeue(out T item)
        {
            try
            {
                this._lock.EnterWriteLock();

                while (this._list.Count != 0)
                {
                    item = this._list[0];
                    this._list.RemoveAt(0);

                    return true;
                }

                item = default;
                return false;
            }
            finally
            {
                this._lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// itemsLeft is the count after removal, so taking the last item returns true with
        /// itemsLeft 0, the same count an empty queue reports along with false.
        /// </summary>
        public Boolean TryDequeue(out T item, out Int32 itemsLeft)
        {
            try
            {
                this._lock.EnterWriteLock();

                while (this._list.Count != 0)
                {
                    item = this._list[0];
                    this._list.RemoveAt(0);
                    itemsLeft = this._list.Count;

                    return true;
                }

                item = default;
                itemsLeft = 0;

                return false;
            }
            finally
            {
                this._lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Removes every item the predicate matches before appending, so older matching entries are
        /// replaced by the new item at the tail: [A, B, A] with match A and item A becomes [B, A].
        /// The new item itself is not tested against match.
        /// </summary>
        public void RemoveAndEnqueue(T item, Predicate<T> match)
        {
            try
            {
                this._lock.EnterWriteLock();

                this._list.RemoveAll(match);
                this._list.Add(item);
            }
            finally
            {
                this._lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Works like RemoveAndEnqueue, but the new item goes to the head, so it is dequeued next.
        /// </summary>
        public void RemoveAndAddToHead(T item, Predicate<T> match)
        {
            try
            {
                this._lock.EnterWriteLock();

                this._list.RemoveAll(match);
                this._list.Insert(0, item);
            }
            finally
            {
                this._lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Passes the live list and the item to action inside the lock. Action may edit the list
        /// freely but must not call this queue's methods, which would hit the non-recursive lock.
        /// Returns false when action is null or returns false; otherwise it returns true only if
        /// the list is non-empty afterwards.
        /// </summary>
        public Boolean EnqueueEx(T item, Func<List<T>, T, Boolean> action)
        {
            try
            {
                this._lock.EnterWriteLock();

                if (action?.Invoke(this._list, item) != true)
                {
                    return false;
                }

                return this._list.Count > 0;
            }
            finally
            {
                this._lock.ExitWriteLock();
            }
        }
    }
    

    /// <summary>
    /// Queue where enqueueing first removes every existing entry that _compareAction matches
    /// against the new one and then appends it, so no remaining entry matches the new item and a
    /// re-enqueued value moves to the tail.
    /// </summary>
    public sealed class ConcurrentQueueUnique<T> : IDisposable
    {
        private readonly List<T>                _queue;
        private readonly System.Threading.ReaderWriterLockSlim _lock;
        /// <summary>
        /// Called as compare(newItem, queuedItem).
        /// </summary>
        private readonly Func<T, T, Boolean>    _compareAction;

        /// <summary>
        /// The default comparison calls Equals on the new item, so enqueueing a null reference
        /// throws NullReferenceException once the queue is non-empty.
        /// </summary>
        public ConcurrentQueueUnique()
            : this((T item1, T item2) => item1.Equals(item2))
        {
        }

        public ConcurrentQueueUnique(Func<T, T, Boolean> compareAction)
        {
            this._lock = new System.Threading.ReaderWriterLockSlim(System.Threading.LockRecursionPolicy.NoRecursion);
            this._queue = new List<T>();
            this._compareAction = compareAction.CheckNullArgument(nameof(compareAction));
        }

        /// <summary>
        /// Clears before disposing the lock, because Clear needs the lock.
        /// </summary>
        public void Dispose()
        {
            this.Clear();

            this._lock.Dispose();
        }

        /// <summary>
        /// Uses the write lock as well, so even reading the count waits for other callers and
        /// blocks them.
        /// </summary>
        public Int32 Count
        {
            get
            {
                try
                {
                    this._lock.EnterWriteLock();
                    return this._queue.Count;
                }
                finally
                {
                    this._lock.ExitWriteLock();
                }
            }
        }

        public Boolean IsEmpty
            => this.Count == 0;

        public void Clear()
        {
            try
            {
                this._lock.EnterWriteLock();

                this._queue.Clear();
            }
            finally
            {
                this._lock.ExitWriteLock();
            }
        }

        public void Remove(Predicate<T> match)
        {
            try
            {
                this._lock.EnterWriteLock();

                this._queue.RemoveAll(match);
            }
            finally
            {
                this._lock.ExitWriteLock();
            }
        }

        public void Enqueue(T item)
        {
            try
            {
                this._lock.EnterWriteLock();

                this.RemoveExisting(item);
                this._queue.Add(item);
            }
            finally
            {
                this._lock.ExitWriteLock();
            }
        }

        public Boolean TryDequeue(out T item)
        {
            try
            {
                this._lock.EnterWriteLock();

                while (this._queue.Count != 0)
                {
                    item = this._queue[0];
                    this._queue.RemoveAt(0);

                    return true;
                }

                item = default;
                return false;
            }
            finally
            {
                this._lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Calls CleanRecursive until it reports no removal. Each call scans from the start and
        /// removes only the first match, so removing k matches takes k+1 scans: [A, B, A] with a
        /// new A takes three passes.
        /// </summary>
        private void RemoveExisting(T item)
        {
            do
            {
            } while (this.CleanRecursive(ref item));
        }

        /// <summary>
        /// Returns true after removing the first queued item that _compareAction matches; false
        /// means no match is left. item is passed by ref but never reassigned.
        /// </summary>
        private Boolean CleanRecursive(ref T item)
        {
            for (var i = 0; i < this._queue.Count; i++)
            {
                if (this._compareAction(item, this._queue[i]))
                {
                    this._queue.RemoveAt(i);
                    return true;
                }
            }

            return false;
        }
    }
    

    /// <summary>
    /// Static comparison with the same logic as the default constructor's lambda, usable as a
    /// method group for compareAction, as in new
    /// ConcurrentQueueUnique&lt;T&gt;(ConcurrentQueueUniqueComparison.Default).
    /// </summary>
    public static class ConcurrentQueueUniqueComparison
    {
        public static Boolean Default<T>(T item1, T item2)
            => item1.Equals(item2);
    }
}
