/*
 * Loads four lookup tables (int, long, float, double) from an embedded manifest resource once, on
 * the first call to vb, vc, vd or ve, and returns entries by index. vg supplies the resource name,
 * and the raw stream goes through x.xa before it is parsed. Each table begins with a masked count.
 * Int and long entries are XOR-masked, while float and double entries are stored as they are. vf
 * uses a separate path that turns a byte block, also passed through x.xa, into a byte, char or
 * typed array.
 */
using System;
using System.IO;
using System.Reflection;

class p {
    private delegate string ResourceNameProvider();

    private sealed class ConstantTable {
        /// <summary>
        /// This must stay above Instance, because static initializers run in textual order and the
        /// constructor calls resourceName.
        /// </summary>
        private static readonly ResourceNameProvider resourceName = new ResourceNameProvider(vg);
        public static readonly ConstantTable Instance = new ConstantTable();

        internal int[] ints;
        internal long[] longs;
        internal float[] floats;
        internal double[] doubles;

        private ConstantTable() {
            // 获取嵌入式资源流
            Stream stream = x.xa(Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName()));
            // Any exception while loading surfaces to callers as a TypeInitializationException,
            // and every later lookup fails the same way.
            Load(stream);
        }

        private void Load(Stream stream) {
            BinaryReader br = new BinaryReader(stream);
            // The stream must hold the four sections in order: ints, longs, floats, doubles. A
            // count that unmasks to zero or less leaves that array null.
            int j = br.ReadInt32() ^ 0x163FD6C5;
            if (j > 0) {
                this.ints = new int[j];
                // Entries fill from the last index down, so for a count of 3 the first stored
                // value lands in index 2.
                while ((j -= 1) >= 0) {
                    this.ints[j] = br.ReadInt32() ^ 0x23AA1C08;
                }
            }
            j = br.ReadInt32() ^ 0x7C5F9783;
            if (j > 0) {
                this.longs = new long[j];
                while ((j -= 1) >= 0) {
                    // The key is a positive 32-bit value widened to long, so only the low 32 bits
                    // are unmasked and the high half is read unchanged.
                    this.longs[j] = br.ReadInt64() ^ 0x2A0C79BDL;
                }
            }
            j = br.ReadInt32() ^ 0x32261D81;
            if (j > 0) {
                this.floats = new float[j];
                while ((j -= 1) >= 0) {
                    this.floats[j] = br.ReadSingle();
                }
            }
            j = br.ReadInt32() ^ 0x498425BF;
            if (j > 0) {
                this.doubles = new double[j];
                while ((j -= 1) >= 0) {
                    this.doubles[j] = br.ReadDouble();
                }
            }
        }

        /// <summary>
        /// The layout is a masked count, a length-prefixed type name, then a kind byte. The name is
        /// read for kinds 1 and 2 too but only used for the other kinds.
        /// </summary>
        internal static Array ReadArray(Stream stream) {
            BinaryReader br = new BinaryReader(stream);
            int count = br.ReadInt32() ^ 0x4584A3FB;
            string typeName = br.ReadString();
            byte kind = br.ReadByte();
            if (kind == 1) {
                byte[] bytes = new byte[count];
                br.Read(bytes, 0, count);
                return bytes;
            }
            if (kind == 2) return br.ReadChars(count);
            // Because GetType is called with throwOnError set to true, a name that cannot be
            // resolved throws instead of returning null.
            Array result = Array.CreateInstance(Type.GetType(typeName, true), count);
            FillArray(kind, result, count, br);
            return result;
        }

        /// <summary>
        /// Each boxed value must match the element type created from the type name, or SetValue
        /// throws. A kind outside 3 to 13 throws on the first element, but a count of zero reads
        /// nothing.
        /// </summary>
        private static void FillArray(byte kind, Array array, int count, BinaryReader reader) {
            for (int i = 0; i < count; i++) {
                object value;
                switch (kind) {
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
                        throw new InvalidOperationException();
                }
                array.SetValue(value, i);
            }
        }
    }

    public static int vb(int a) {
        // An index outside the table throws IndexOutOfRangeException.
        return ConstantTable.Instance.ints[a];
    }

    public static long vc(int a) {
        return ConstantTable.Instance.longs[a];
    }
    public static float vd(int a) {
        return ConstantTable.Instance.floats[a];
    }
    public static double ve(int a) {
        return ConstantTable.Instance.doubles[a];
    }

    public static Array vf(byte[] a) {
        Stream stream = x.xa(new MemoryStream(a));
        try {
            // The finally block disposes the wrapped stream even when parsing throws.
            return ConstantTable.ReadArray(stream);
        }
        finally {
            if (stream != null) {
                ((IDisposable)stream).Dispose();
            }
        }
    }

    public static string vg() {
        char[] array = "ñàÃÿÔ".ToCharArray();
        int num = array.Length;
        while (--num >= 0) {
            // Each char is XORed with one fixed char, walking backwards from the end.
            array[num] ^= '\u0096';
        }
        return new string(array);
    }
}
