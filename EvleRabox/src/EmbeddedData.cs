/*
 * Supplies numeric constants and arrays read from binary data embedded in the assembly. A
 * singleton ResourceData opens a manifest resource, named by the string DecodeResourceName
 * returns, and passes the stream through j.ef. It then fills four typed tables, which GetInt32,
 * GetInt64, GetSingle and GetDouble index into. LoadArray sends a caller's byte buffer through the
 * same j.ef wrapping and rebuilds one typed array from a short header. The first getter call runs
 * the whole load, so any exception during loading surfaces there as a TypeInitializationException.
 */
using System;

internal class EmbeddedData
{
    /// <summary>
    /// The index must lie within the loaded table. A table whose stored count was zero or negative
    /// stays null, so any lookup into it throws.
    /// </summary>
    public static int GetInt32(int a)
    {
        return ResourceData.Instance.Ints[a];
    }
    public static long GetInt64(int a)
    {
        return ResourceData.Instance.Longs[a];
    }
    public static float GetSingle(int a)
    {
        return ResourceData.Instance.Floats[a];
    }
    public static double GetDouble(int a)
    {
        return ResourceData.Instance.Doubles[a];
    }
    public static System.Array LoadArray(byte[] a)
    {
        using (System.IO.Stream stream = j.ef(new System.IO.MemoryStream(a)))
        {
            return ResourceData.ReadArray(stream);
        }
    }
    public static string DecodeResourceName()
    {
        // Each character is XORed with the same key. The backward walk does not change the result,
        // because each position is handled on its own.
        char[] chars = "\u0013*\u0010>".ToCharArray();
        for (int i = chars.Length - 1; i >= 0; i--)
        {
            chars[i] = (char)(chars[i] ^ 'y');
        }
        return new string(chars);
    }
    private delegate string NameProvider();
    private sealed class ResourceData
    {
        /// <summary>
        /// Assigned before Instance in the static constructor, because the private constructor
        /// invokes it. Swapping those two assignments would call through a null delegate.
        /// </summary>
        private static readonly NameProvider nameProvider;
        public static readonly ResourceData Instance;
        internal int[] Ints;
        internal long[] Longs;
        internal float[] Floats;
        internal double[] Doubles;

        static ResourceData()
        {
            nameProvider = new NameProvider(EmbeddedData.DecodeResourceName);
            Instance = new ResourceData();
        }

        private ResourceData()
        {
            System.IO.Stream stream = j.ef(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(nameProvider.Invoke()));
            Load(stream);
        }

        private void Load(System.IO.Stream a)
        {
            System.IO.BinaryReader binaryReader = new System.IO.BinaryReader(a);

            // Each section starts with a count masked by its own XOR constant, and only a positive
            // count allocates a table.
            int count = binaryReader.ReadInt32() ^ 1358466704;
            if (count > 0)
            {
                Ints = new int[count];
                // Fills from the last index down to zero, so values are stored in reverse. For
                // example, with a count of 3 the first value read lands at index 2.
                while (--count >= 0)
                {
                    Ints[count] = binaryReader.ReadInt32() ^ (-1019649001 ^ -147719024);
                }
            }

            count = binaryReader.ReadInt32() ^ 919345429;
            if (count > 0)
            {
                Longs = new long[count];
                while (--count >= 0)
                {
                    Longs[count] = binaryReader.ReadInt64() ^ unchecked((-1602403987 ^ -450603633) + -552863176);
                }
            }

            count = binaryReader.ReadInt32() ^ 1310994239;
            if (count > 0)
            {
                Floats = new float[count];
                while (--count >= 0)
                {
                    // Floats and doubles are read unmasked, unlike ints and longs.
                    Floats[count] = binaryReader.ReadSingle();
                }
            }

            count = binaryReader.ReadInt32() ^ ~(-1420666193 ^ 205969520);
            if (count > 0)
            {
                Doubles = new double[count];
                while (--count >= 0)
                {
                    Doubles[count] = binaryReader.ReadDouble();
                }
            }
        }

        internal static System.Array ReadArray(System.IO.Stream a)
        {
            System.IO.BinaryReader binaryReader = new System.IO.BinaryReader(a);
            // The header is a masked element count, a type name and a kind byte. Kinds 1 and 2
            // return bytes or chars directly and never use the type name.
            int count = binaryReader.ReadInt32() ^ 750952450;
            string typeName = binaryReader.ReadString();
            byte kind = binaryReader.ReadByte();
            if (kind == 1)
            {
                byte[] bytes = new byte[count];
                binaryReader.Read(bytes, 0, count);
                return bytes;
            }
            if (kind == 2)
            {
                return binaryReader.ReadChars(count);
            }
            // GetType is called with throwOnError true, so an unresolvable type name throws
            // instead of returning null.
            System.Array array = System.Array.CreateInstance(System.Type.GetType(typeName, true), count);
            ReadValues(kind, array, count, binaryReader);
            return array;
        }

        private static void ReadValues(byte kind, System.Array array, int count, System.IO.BinaryReader reader)
        {
            // The kind picks the BinaryReader method used for each element. SetValue must accept
            // that boxed value for the array's element type, so kind 6 needs an Int32 array. A
            // kind outside 3 to 13 throws on the first element, but with a count of zero nothing
            // is read and the kind is never checked.
            for (int i = 0; i < count; i++)
            {
                object value;
                switch (kind)
                {
                    case 3:
                        value = reader.ReadBoolean();
                        break;
                    case 4:
                        value = reader.ReadDouble();
                        break;
                    case 5:
                        value = reader.ReadInt16();
                        break;
                    case 6:
                        value = reader.ReadInt32();
                        break;
                    case 7:
                        value = reader.ReadInt64();
                        break;
                    case 8:
                        value = reader.ReadSByte();
                        break;
                    case 9:
                        value = reader.ReadSingle();
                        break;
                    case 10:
                        value = reader.ReadUInt16();
                        break;
                    case 11:
                        value = reader.ReadUInt32();
                        break;
                    case 12:
                        value = reader.ReadUInt64();
                        break;
                    case 13:
                        value = reader.ReadDecimal();
                        break;
                    default:
                        throw new System.InvalidOperationException();
                }
                array.SetValue(value, i);
            }
        }
    }
}
