/*
 * Wraps a byte array and reads and writes unsigned integers of 1, 2, 4 or 8 bytes in little-endian
 * order, either at a given index or at an internal Position that each such call moves forward. All
 * methods work directly on the wrapped array, which is copied only when makeCopy is set, so
 * changes made through ToArray, ToStream or the indexer show up everywhere. The static From and
 * TryCreateFrom methods build an instance from an array, a file, a base-64 string or an assembly
 * resource and give null or false on failure instead of throwing. Bounds are not checked here: an
 * index outside the array raises IndexOutOfRangeException from the array access itself.
 */
using System;
using System.IO;
using System.Reflection;

namespace Zalbevan
{
    /// <summary>
    /// Supplies methods for creating, copying, deleting, moving, and opening lists of bytes.
    /// </summary>
    public class ByteArray
    {
        /// <summary>
        /// Not null after any constructor, since a null argument is replaced by an empty array.
        /// </summary>
        private readonly Byte[] _bytes;
        /// <summary>
        /// Starts at 0 and is used only by the parameterless Read and Write methods and
        /// ReadAndAdvance.
        /// </summary>
        private Int32 _position;

        /// <summary>
        /// Gets the number of bytes in the byte array.
        /// </summary>
        public Int32 Length => this._bytes.Length;

        /// <summary>
        /// Initializes a new instance of the <see cref="ByteArray" /> class.
        /// </summary>
        /// <param name="length">The length of the byte array, in bytes.</param>
        public ByteArray(Int32 length)
        {
            // A negative length throws OverflowException from the allocation.
            this._bytes = new Byte[length];
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ByteArray" /> class.
        /// </summary>
        /// <param name="bytes">The byte array containing the <see cref="System.Byte">Bytes</see> to initialize the byte array with.</param>
        public ByteArray(Byte[] bytes)
        {
            // The passed array is shared, not copied. A call with one argument picks this overload
            // rather than the one with makeCopy.
            this._bytes = bytes ?? Array.Empty<Byte>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ByteArray" /> class.
        /// </summary>
        /// <param name="bytes">The byte array containing the <see cref="System.Byte">Bytes</see> to initialize this class with.</param>
        /// <param name="makeCopy">True to copy the bytes instead of using the passed array.</param>
        public ByteArray(Byte[] bytes, Boolean makeCopy = false)
        {
            // A copy is made only when asked for and when there is something to copy; null becomes
            // an empty array and an empty array is kept as it is.
            if (!makeCopy || bytes == null || bytes.Length == 0)
            {
                this._bytes = bytes ?? Array.Empty<Byte>();
            }
            else
            {
                this._bytes = new Byte[bytes.Length];
                bytes.CopyTo(this._bytes, 0);
            }
        }

        /// <summary>
        /// Gets the byte array from this instance.
        /// </summary>
        /// <returns>Byte array.</returns>
        public Byte[] ToArray() => this._bytes;

        /// <summary>
        /// Converts the entire byte array to an equivalent base-64 encoded string.
        /// </summary>
        public String ToBase64String() => this._bytes.ToBase64String();

        /// <summary>
        /// Creates a stream representing the byte array.
        /// </summary>
        public Stream ToStream() => new MemoryStream(this._bytes);

        /// <summary>
        /// Creates the specified file, copies the contents of this instanus to that file, and then closes the file.
        /// </summary>
        /// <param name="filePath">The path to the file to create.</param>
        /// <returns>True when file was created.</returns>
        public Boolean ToFile(String filePath) => this._bytes == null ? false : IoHelpers.WriteBinaryFile(filePath, this._bytes);

        /// <summary>
        /// Copies the entire byte array to a compatible one-dimensional Array, starting at the beginning of the target array.
        /// </summary>
        public void CopyTo(Byte[] target) => this.CopyTo(target, 0);

        /// <summary>
        /// Copies the entire byte array to a compatible one-dimensional Array, starting at the specified index of the target array.
        /// </summary>
        public void CopyTo(Byte[] target, Int32 index) => this._bytes.CopyTo(target, index);

        /// <summary>
        /// Gets or sets the element at the specified position.
        /// </summary>
        /// <returns>The element at the specified position.</returns>
        public Byte this[Int32 position]
        {
            // Plain array access that neither reads nor moves Position.
            get => this._bytes[position];
            set => this._bytes[position] = value;
        }

        #region Read & Write methods

        /// <summary>
        /// Reads one byte at the specified position from the byte array.
        /// </summary>
        public Byte Read8(Int32 position) => this[position];

        /// <summary>
        /// Reads two bytes at the specified position from the byte array.
        /// </summary>
        public UInt16 Read16(Int32 position) => (UInt16)this.Read(position, 2);

        /// <summary>
        /// Reads four bytes at the specified position from the array.
        /// </summary>
        public UInt32 Read32(Int32 position) => (UInt32)this.Read(position, 4);

        /// <summary>
        /// Reads eight bytes at the specified position from the array.
        /// </summary>
        public UInt64 Read64(Int32 position) => this.Read(position, 8);

        /// <summary>
        /// Builds the value little-endian: the byte at position gives the lowest 8 bits. Example:
        /// bytes 0x34 and 0x12 at indices 0 and 1 give Read16(0) = 0x1234. The result holds at most
        /// 8 bytes.
        /// </summary>
        private UInt64 Read(Int32 position, Int32 count)
        {
            var shift = 0;
            var value = 0UL;
            for (var i = 0; i < count; ++i)
            {
                // The cast to UInt64 comes before the shift, so bytes beyond the fourth are
                // shifted in 64-bit arithmetic instead of int arithmetic.
                value |= (UInt64)this._bytes[position] << shift;
                position++;
                shift += 8;
            }
            return value;
        }

        /// <summary>
        /// Writes one byte at the specified position in the byte array.
        /// </summary>
        public void Write8(Int32 position, Byte value) => this[position] = value;

        /// <summary>
        /// Writes two bytes at the specified position in the byte array.
        /// </summary>
        public void Write16(Int32 position, UInt16 value) => this.Write(position, 2, value);

        /// <summary>
        /// Writes four bytes at the specified position in the byte array.
        /// </summary>
        public void Write32(Int32 position, UInt32 value) => this.Write(position, 4, value);

        /// <summary>
        /// Writes eight bytes at the specified position in the byte array.
        /// </summary>
        public void Write64(Int32 position, UInt64 value) => this.Write(position, 8, value);

        /// <summary>
        /// Stores the lowest byte first, the inverse of Read. Example: Write16(0, 0x1234) puts 0x34
        /// at index 0 and 0x12 at index 1. If the range runs past the end, the bytes before the end
        /// are already written when the exception is thrown.
        /// </summary>
        private void Write(Int32 position, Int32 count, UInt64 value)
        {
            var shift = 0;
            for (var i = 0; i < count; ++i)
            {
                this._bytes[position] = (Byte)((value >> shift) & 0xFF);
                position++;
                shift += 8;
            }
        }

        #endregion

        #region Read & Write with position

        /// <summary>
        /// Gets or sets the internal position used when reading or writing operations take place
        /// </summary>
        public Int32 Position { get => this._position; set => this._position = value; }

        /// <summary>
        /// Reads one byte from this array. The internal position will be set to point to the next position.
        /// </summary>
        public Byte Read8() => (Byte)this.ReadAndAdvance(1);

        /// <summary>
        /// Reads two bytes in this array. The internal position will be set to point to the next position.
        /// </summary>
        public UInt16 Read16() => (UInt16)this.ReadAndAdvance(2);

        /// <summary>
        /// Reads four bytes in this array. The internal position will be set to point to the next position.
        /// </summary>
        public UInt32 Read32() => (UInt32)this.ReadAndAdvance(4);

        /// <summary>
        /// Reads eight bytes in this array. The internal position will be set to point to the next position.
        /// </summary>
        public UInt64 Read64() => this.ReadAndAdvance(8);

        /// <summary>
        /// Reads any number of bytes at the specified position and advances registry to the next position.
        /// </summary>
        public UInt64 ReadAndAdvance(Int32 count)
        {
            // Position moves only after a successful read, so a read past the end leaves it
            // unchanged.
            var value = this.Read(this.Position, count);
            // Example: starting at 0, Read16() and then Read32() read indices 0 to 1 and 2 to 5
            // and leave Position at 6.
            this.Position += count;
            return value;
        }

        /// <summary>
        /// Writes one byte at the specified position in this array and advances registry to the next position.
        /// </summary>
        public void Write8(Byte value) => this.WriteAndAdvance(1, value);

        /// <summary>
        /// Writes two bytes at the specified position in this array and advances registry to the next position.
        /// </summary>
        public void Write16(UInt16 value) => this.WriteAndAdvance(2, value);

        /// <summary>
        /// Writes four bytes at the specified position in this array and advances registry to the next position.
        /// </summary>
        public void Write32(UInt32 value) => this.WriteAndAdvance(4, value);

        /// <summary>
        /// Writes eight bytes at the specified position in this array and advances registry to the next position.
        /// </summary>
        public void Write64(UInt64 value) => this.WriteAndAdvance(8, value);

        private void WriteAndAdvance(Int32 count, UInt64 value)
        {
            // As with reads, Position does not move when the write throws, though bytes before the
            // end may already have changed.
            this.Write(this.Position, count, value);
            this.Position += count;
        }

        #endregion

        /// <summary>
        /// Fills the byte array with the specified value .
        /// </summary>
        public void Fill(Byte value) => this._bytes.Fill(value);

        /// <summary>
        /// Performs exclusive or (eq.) the byte array with the specified mask.
        /// </summary>
        public void Xor(Byte xorMask) => this._bytes.Xor(xorMask);

        /// <summary>
        /// Creates a new instance of the ByteArray from an existing byte array.
        /// </summary>
        public static ByteArray FromArray(Byte[] bytes) => TryCreateFromArray(bytes, out var byteArray) ? byteArray : null;

        /// <summary>
        /// Creates a new instance of the ByteArray from an existing byte array.
        /// </summary>
        /// <returns>True, if successful.</returns>
        public static Boolean TryCreateFromArray(Byte[] bytes, out ByteArray byteArray)
        {
            // Wraps the array without copying; only a null array fails.
            byteArray = bytes == null ? null : new ByteArray(bytes);
            return byteArray != null;
        }

        /// <summary>
        /// Creates a new instance of the ByteArray from a existing file.
        /// </summary>
        public static ByteArray FromFile(String filePath) => TryCreateFromFile(filePath, out var byteArray) ? byteArray : null;

        /// <summary>
        /// Creates a new instance of the ByteArray from a existing file.
        /// </summary>
        /// <returns>True, if successful.</returns>
        public static Boolean TryCreateFromFile(String filePath, out ByteArray byteArray) => TryCreateFromArray(IoHelpers.ReadBinaryFile(filePath), out byteArray);

        /// <summary>
        /// Creates a new instance of the ByteArray from a base-64 string.
        /// </summary>
        public static ByteArray FromBase64String(String base64String) => TryCreateFromBase64String(base64String, out var byteArray) ? byteArray : null;

        /// <summary>
        /// Tries to convert base-64 string to byte array. 
        /// </summary>
        /// <returns>True, if successful.</returns>
        public static Boolean TryCreateFromBase64String(String base64String, out ByteArray byteArray)
        {
            try
            {
                // Convert.FromBase64String throws on null or malformed input. The exception is
                // logged with only the string's length, and false is returned.
                return TryCreateFromArray(Convert.FromBase64String(base64String), out byteArray);
            }
            catch (Exception exc)
            {
                Tracer.Error(exc, $"ByteArray.TryCreateFromBase64String(<{base64String?.Length}-character string>) Exception");
                byteArray = null;
                return false;
            }
        }

        /// <summary>
        /// Creates a new instance of the ByteArray from a existing file in an assembly resource.
        /// </summary>
        public static ByteArray FromResource(Assembly assembly, String filePath) => TryCreateFromResource(assembly, filePath, out var byteArray) ? byteArray : null;

        /// <summary>
        /// Creates a new instance of the ByteArray from a existing  file in an assembly resource.
        /// </summary>
        /// <returns>True, if successful.</returns>
        public static Boolean TryCreateFromResource(Assembly assembly, String filePath, out ByteArray byteArray)
        {
            try
            {
                // filePath is replaced by what FindFile returns, so a later error message shows
                // that value; any exception from either call leads to false.
                filePath = assembly.FindFile(filePath);
                return TryCreateFromArray(assembly.ReadBinaryFile(filePath), out byteArray);
            }
            catch (Exception exc)
            {
                Tracer.Error(exc, $@"ByteArray FromResource(""{filePath}"") Exception");
                byteArray = null;
                return false;
            }
        }
    }
}
