/// <summary>
/// Loads four tables of numeric constants (int, long, float and double) from an embedded resource
/// on first use and serves them by index through vb, vc, vd and ve. It also rebuilds typed arrays
/// from byte blobs through vf. The resource name comes from vg through the resourceName delegate.
/// Any of the four getters triggers the nested class's static constructor, which reads the whole
/// resource once. Later calls are plain array lookups.
/// </summary>
internal class p
{
    /// <summary>
    /// Reads from the shared pool. An index outside the table throws IndexOutOfRangeException. If
    /// the stored count was zero or less, the table is never allocated, so any lookup throws
    /// NullReferenceException.
    /// </summary>
    public static int vb(int index)
    {
        return p.ConstantPool.vh.ints[index];
    }

    public static long vc(int index)
    {
        return p.ConstantPool.vh.longs[index];
    }

    public static float vd(int index)
    {
        return p.ConstantPool.vh.floats[index];
    }

    public static double ve(int index)
    {
        return p.ConstantPool.vh.doubles[index];
    }

    /// <summary>
    /// Wraps the bytes in a MemoryStream, passes it through x.xa and decodes exactly one array with
    /// ReadArray. The stream is disposed once the array is built.
    /// </summary>
    public static System.Array vf(byte[] data)
    {
        using (System.IO.Stream stream = x.xa(new System.IO.MemoryStream(data)))
        {
            return p.ConstantPool.ReadArray(stream);
        }
    }

    /// <summary>
    /// Builds the resource name at run time by XORing each character with 'W'. The order of the
    /// loop does not affect the result.
    /// </summary>
    public static string vg()
    {
        char[] array = "\u000F%\u00056".ToCharArray();
        for (int i = array.Length - 1; i >= 0; i--)
        {
            array[i] ^= 'W';
        }
        return new string(array);
    }

    private sealed class ConstantPool
    {
        /// <summary>
        /// Creates the single instance, so the resource is read once per application domain. If it
        /// fails, the failure surfaces as a TypeInitializationException on this and every later
        /// access.
        /// </summary>
        static ConstantPool()
        {
            ConstantPool.vh = new p.ConstantPool();
        }

        private ConstantPool()
        {
            System.IO.Stream stream = x.xa(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(p.ConstantPool.resourceName()));
            this.Load(stream);
        }

        /// <summary>
        /// Reads four sections in a fixed order: int, long, float, double. Each section starts with
        /// a count XORed with its own key. Only the int and long elements are unmasked; floats and
        /// doubles are stored raw.
        /// </summary>
        private void Load(System.IO.Stream stream)
        {
            System.IO.BinaryReader binaryReader = new System.IO.BinaryReader(stream);
            int i = binaryReader.ReadInt32() ^ (-405305139 ^ -455698690);
            if (i > 0)
            {
                this.ints = new int[i];
                // Fills from the last index down. For a decoded count of 3, the elements read go
                // to indexes 2, 1 and 0, so the resource stores them in reverse.
                while (i > 0)
                {
                    i--;
                    this.ints[i] = (binaryReader.ReadInt32() ^ 391475686);
                }
            }
            i = (binaryReader.ReadInt32() ^ 2097505985);
            if (i > 0)
            {
                this.longs = new long[i];
                while (i > 0)
                {
                    i--;
                    this.longs[i] = (binaryReader.ReadInt64() ^ 738574724 ^ 164379781);
                }
            }
            i = (binaryReader.ReadInt32() ^ 1352156620);
            if (i > 0)
            {
                this.floats = new float[i];
                while (i > 0)
                {
                    i--;
                    this.floats[i] = binaryReader.ReadSingle();
                }
            }
            i = (binaryReader.ReadInt32() ^ 1675046389);
            if (i > 0)
            {
                this.doubles = new double[i];
                while (i > 0)
                {
                    i--;
                    this.doubles[i] = binaryReader.ReadDouble();
                }
            }
        }

        /// <summary>
        /// The format is a masked length, a length-prefixed type name and a kind byte. Kinds 1 and
        /// 2 return byte[] and char[] and ignore the type name.
        /// </summary>
        internal static System.Array ReadArray(System.IO.Stream stream)
        {
            System.IO.BinaryReader binaryReader = new System.IO.BinaryReader(stream);
            int num = binaryReader.ReadInt32() ^ 1121340190;
            string text = binaryReader.ReadString();
            byte b = binaryReader.ReadByte();
            if (b == 1)
            {
                byte[] array = new byte[num];
                binaryReader.Read(array, 0, num);
                return array;
            }
            if (b == 2)
            {
                return binaryReader.ReadChars(num);
            }
            // For any other kind, the element type comes from the type name. GetType with
            // throwOnError true throws if the name does not resolve.
            System.Array array2 = System.Array.CreateInstance(System.Type.GetType(text, true), num);
            p.ConstantPool.FillArray(b, array2, num, binaryReader);
            return array2;
        }

        /// <summary>
        /// The kind byte picks one BinaryReader method for every element. SetValue throws if the
        /// boxed value does not match the array's element type. A kind outside 3–13 throws on the
        /// first element, but a count of 0 reads nothing and returns normally.
        /// </summary>
        private static void FillArray(byte kind, System.Array target, int count, System.IO.BinaryReader reader)
        {
            int num = 0;
            while (num < count)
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
                target.SetValue(value, num);
                num++;
            }
        }

        /// <summary>
        /// Static field initializers run before the static constructor body, so this delegate is
        /// set before the constructor uses it.
        /// </summary>
        private static readonly p.ResourceNameProvider resourceName = new p.ResourceNameProvider(p.vg);

        public static readonly p.ConstantPool vh;

        internal int[] ints;

        internal long[] longs;

        internal float[] floats;

        internal double[] doubles;
    }

    private delegate string ResourceNameProvider();
}
