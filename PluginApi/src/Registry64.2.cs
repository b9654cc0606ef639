/*
 * Wraps the Windows registry API in advapi32, called through P/Invoke, to open, create and delete
 * keys and to read, write and delete values. When the process is 32-bit, keys are opened in the
 * 64-bit view. An instance owns one open key handle from construction until Dispose, and its
 * constructor throws if the key cannot be opened. The static helpers each open a short-lived
 * instance for one operation, dispose it, and turn exceptions into false, null or an empty array.
 * Instance methods report native failures through Tracer.Warning and return false or null instead
 * of throwing.
 */
namespace Zalbevan
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Text;

    public partial class Registry64 : IDisposable
    {
        /// <summary>
        /// Passed as dwOptions to RegCreateKeyEx so that a created key is stored persistently
        /// rather than held only in memory.
        /// </summary>
        private const Int32 RegOptionNonVolatile = 0;
        /// <summary>
        /// OR-ed into the access mask by RegistryHandle only when the process is 32-bit, so the
        /// 64-bit registry view is opened instead of the redirected 32-bit one.
        /// </summary>
        private const Int32 KeyWow64_64Key = 0x0100;
        private const Int32 KeyWow64_32Key = 0x0200;
        /// <summary>
        /// KeyRead alone gives read-only access; KeyRead | KeyWrite gives read-write access (see
        /// RegistryHandle).
        /// </summary>
        private const Int32 KeyRead = 131097;
        private const Int32 KeyWrite = 131078;
        /// <summary>
        /// Besides 0, the only result of the size-probing first query in TryReadValue that lets the
        /// read continue.
        /// </summary>
        private const Int32 RerUnknownValue = 234;

        // Data Types
        private const Int32 RegNone = 0; // No value type
        private const Int32 RegSz = 1; // Unicode nul terminated string
        private const Int32 RegExpandSz = 2; // Unicode nul terminated string (with environment variable references)
        private const Int32 RegBinary = 3; // Free form binary
        private const Int32 RegDword = 4; // 32-bit number
        private const Int32 RegMultiSz = 7; // Multiple Unicode strings
        private const Int32 RegQword = 11; // 64-bit number

        /// <summary>
        /// Hive and path are stored only after the key has opened, and SubKeyExists combines them
        /// to open child keys by full path.
        /// </summary>
        private readonly Registry64Hive registryHive;
        private readonly String registryPath;
        /// <summary>
        /// Owns the open key; every native call passes its raw value through the explicit IntPtr
        /// conversion, and Dispose sets it to null.
        /// </summary>
        private RegistryHandle registryHandle;
        /// <summary>
        /// Makes Dispose idempotent, so a second call neither closes the handle again nor throws.
        /// </summary>
        private Boolean isDisposed;

        /// <summary>
        /// Joins with a single backslash and no trimming, e.g. "Software\App" and "Sub" give
        /// "Software\App\Sub"; a trailing backslash on path1 would produce a doubled separator.
        /// </summary>
        public static String Combine(String path1, String path2)
        {
            return path1 + @"\" + path2;
        }

        public Registry64Hive RegistryHive => this.registryHive;
        public String RegistryPath => this.registryPath;

        [DllImport("advapi32.dll", EntryPoint = "RegCreateKeyEx", CharSet = CharSet.Auto)]
        private static extern Int32 RegCreateKeyEx(
                                                   IntPtr hKey,
                                                   String lpSubKey,
                                                   Int32 reserved,
                                                   String lpClass,
                                                   Int32 dwOptions,
                                                   Int32 samDesired,
                                                   IntPtr lpSecurityAttributes,
                                                   out IntPtr phkResult,
                                                   out Int32 lpdwDisposition);

        /// <summary>
        /// Forwards to the overload with an out parameter and discards that value, keeping only the
        /// Boolean result.
        /// </summary>
        public static Boolean CreateSubKey(
            Registry64Hive registryHive,
            String registryPath,
            String keyName,
            String defaultValue = null)
        {
            return Registry64.CreateSubKey(registryHive, registryPath, keyName, out _, defaultValue);
        }

        [DllImport("advapi32.dll", EntryPoint = "RegDeleteTree", CharSet = CharSet.Auto)]
        private static extern Int32 RegDeleteTree(IntPtr hKey, String lpSubKey);

        /// <summary>
        /// Opens the parent key read-write, because deleting a subtree needs write access; a parent
        /// that cannot be opened makes the constructor throw, which is logged and returned as
        /// false.
        /// </summary>
        public static Boolean DeleteSubKey(Registry64Hive registryHive, String registryPath, String keyName)
        {
            try
            {
                using (var key = new Registry64(registryHive, registryPath, readOnly: false))
                {
                    return key.DeleteSubKey(keyName);
                }
            }
            catch (Exception e)
            {
                Tracer.Warning(e, $"Registry64.DeleteSubKey failed: RegistryHive={registryHive}, RegistryPath={registryPath}, KeyName={keyName}");
                return false;
            }
        }

        /// <summary>
        /// Any exception, including a parent key that cannot be opened, is returned as false
        /// without logging, so "not found" and "failed" look the same to the caller.
        /// </summary>
        public static Boolean SubKeyExists(Registry64Hive registryHive, String registryPath, String keyName)
        {
            try
            {
                using (var key = new Registry64(registryHive, registryPath))
                {
                    return key.SubKeyExists(keyName);
                }
            }
            catch
            {
                return false;
            }
        }

        public static Boolean ValueExists(Registry64Hive registryHive, String registryPath, String valueName)
        {
            try
            {
                using (var key = new Registry64(registryHive, registryPath))
                {
                    return key.ValueExists(valueName);
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null both when the read fails and when it succeeds on a REG_NONE value, so
        /// callers that must tell these apart should use TryReadValue.
        /// </summary>
        public static Object ReadValue(Registry64Hive registryHive, String registryPath, String valueName)
        {
            return Registry64.TryReadValue(registryHive, registryPath, valueName, out var value) ? value : null;
        }

        /// <summary>
        /// The out value is set on every path: by the instance TryReadValue on success, or to null
        /// in the catch.
        /// </summary>
        public static Boolean TryReadValue(Registry64Hive registryHive, String registryPath, String valueName, out Object value)
        {
            try
            {
                using (var key = new Registry64(registryHive, registryPath))
                {
                    return key.TryReadValue(valueName, out value);
                }
            }
            catch (Exception e)
            {
                Tracer.Warning(e, $"Registry64.TryReadValue failed: RegistryHive={registryHive}, RegistryPath={registryPath}, ValueName={valueName}");
                value = null;
                return false;
            }
        }

        public static Boolean WriteValue(Registry64Hive registryHive, String registryPath, String valueName, Object value)
        {
            try
            {
                using (var key = new Registry64(registryHive, registryPath, readOnly: false))
                {
                    return key.WriteValue(valueName, value);
                }
            }
            catch (Exception e)
            {
                Tracer.Warning(e, $"Registry64.WriteValue failed: RegistryHive={registryHive}, RegistryPath={registryPath}, ValueName={valueName}");
                return false;
            }
        }

        public static Boolean DeleteValue(Registry64Hive registryHive, String registryPath, String valueName)
        {
            try
            {
                using (var key = new Registry64(registryHive, registryPath, readOnly: false))
                {
                    return key.DeleteValue(valueName);
                }
            }
            catch (Exception e)
            {
                Tracer.Warning(e, $"Registry64.DeleteValue failed: RegistryHive={registryHive}, RegistryPath={registryPath}, ValueName={valueName}");
                return false;
            }
        }

        /// <summary>
        /// Never returns null: a failed open and a failed enumeration (null from the instance
        /// method) both become an empty array.
        /// </summary>
        public static String[] GetSubKeyNames(Registry64Hive registryHive, String registryPath)
        {
            try
            {
                using (var key = new Registry64(registryHive, registryPath))
                {
                    return key.GetSubKeyNames() ?? Array.Empty<String>();
                }
            }
            catch (Exception e)
            {
                Tracer.Warning(e, $"Registry64.GetSubKeyNames failed: RegistryHive={registryHive}, RegistryPath={registryPath}");
                return Array.Empty<String>();
            }
        }

        /// <summary>
        /// Read-only by default; write operations must pass readOnly: false, or the native write
        /// calls fail for lack of access.
        /// </summary>
        public Registry64(Registry64Hive registryHive, String registryPath, Boolean readOnly = true)
        {
            this.registryHandle = new RegistryHandle(registryHive, registryPath, readOnly);
            if (this.registryHandle.IsInvalid)
            {
                throw new Exception($"Failed to open the requested registry key: RegistryHive={registryHive}, RegistryPath={registryPath}");
            }

            this.registryHive = registryHive;
            this.registryPath = registryPath;
        }

        /// <summary>
        /// Creation is relative to this instance's open key, so keyName may contain backslashes for
        /// nested levels; an existing key is reported as success without a native call.
        /// </summary>
        public Boolean CreateSubKey(String keyName)
        {
            if (this.SubKeyExists(keyName))
            {
                return true;
            }

            // The disposition output, which tells whether the key was created or already existed,
            // is discarded because the earlier existence check already covers that case.
            var result = Registry64.RegCreateKeyEx(
                                                   (IntPtr)this.registryHandle,
                                                   keyName,
                                                   0,
                                                   null,
                                                   Registry64.RegOptionNonVolatile,
                                                   0,
                                                   IntPtr.Zero,
                                                   out var createdHandle,
                                                   out _);
            if (result == 0)
            {
                // Only creation is needed, so the new key's handle is wrapped and closed at once
                // to avoid leaking it.
                new RegistryHandle(createdHandle).Dispose();
                return true;
            }

            Tracer.Warning($"Registry64.CreateSubKey failed: ReturnValue={result}, KeyName={keyName}");
            return false;
        }

        [DllImport("advapi32", EntryPoint = "RegQueryValueEx", CharSet = CharSet.Auto)]
        private static extern Int32 RegQueryValueEx(IntPtr hKey, String lpValueName, Int32[] lpReserved, out Int32 lpType, StringBuilder lpData, ref Int32 lpcbData);

        [DllImport("advapi32", EntryPoint = "RegQueryValueEx", CharSet = CharSet.Auto)]
        private static extern Int32 RegQueryValueEx(IntPtr hKey, String lpValueName, Int32[] lpReserved, out Int32 lpType, IntPtr lpData, ref Int32 lpcbData);

        /// <summary>
        /// A missing subkey counts as success, so repeated deletes of the same key all return true.
        /// </summary>
        public Boolean DeleteSubKey(String keyName)
        {
            if (!this.SubKeyExists(keyName))
            {
                return true;
            }

            // RegDeleteTree removes the subkey together with all of its descendant keys and
            // values, not only an empty key.
            var result = Registry64.RegDeleteTree((IntPtr)this.registryHandle, keyName);
            if (result == 0)
            {
                return true;
            }

            Tracer.Warning($"Registry64.RegDeleteTree failed: ReturnValue={result}, KeyName={keyName}");
            return false;
        }

        /// <summary>
        /// Opens the child by its full path from the hive root rather than relative to this handle;
        /// any open failure, including access denied, reads as "does not exist".
        /// </summary>
        public Boolean SubKeyExists(String keyName)
        {
            using (var key = new RegistryHandle(this.RegistryHive, Registry64.Combine(this.RegistryPath, keyName), readOnly: true))
            {
                return key.IsInvalid == false;
            }
        }

        /// <summary>
        /// Probes with a null data buffer and a size of 0, so only the value's existence and size
        /// are queried and no data is copied.
        /// </summary>
        public Boolean ValueExists(String valueName)
        {
            const Int32 ERROR_FILE_NOT_FOUND = 2;
            const Int32 ERROR_SUCCESS = 0;

            var size = 0;
            var result = RegQueryValueEx((IntPtr)this.registryHandle, valueName, null, out _, null, ref size);
            if (result == ERROR_SUCCESS) // Success
            {
                return true;
            }

            if (result == ERROR_FILE_NOT_FOUND) // The value does not exist.
            {
                return false;
            }

            Tracer.Warning($"Registry64.RegQueryValueEx failed: ReturnValue={result}, ValueName={valueName}");
            return false;
        }

        /// <summary>
        /// Returns defaultValue when the read fails or when the stored object is not of the
        /// requested .NET type; the other typed readers below follow the same pattern.
        /// </summary>
        public Int64 ReadIntegerValue(String valueName, Int64 defaultValue = -1)
        {
            return this.TryReadValue(valueName, out var value) && value is Int64 integer ? integer : defaultValue;
        }

        public String ReadStringValue(String valueName, String defaultValue = null)
        {
            return this.TryReadValue(valueName, out var value) && value is String text ? text : defaultValue;
        }

        public String[] ReadMultiStringValue(String valueName, String[] defaultValue = null)
        {
            return this.TryReadValue(valueName, out var value) && value is String[] text ? text : defaultValue;
        }

        public Byte[] ReadBinaryValue(String valueName, Byte[] defaultValue = null)
        {
            return this.TryReadValue(valueName, out var value) && value is Byte[] binary ? binary : defaultValue;
        }

        /// <summary>
        /// Works in two passes: a probe with no buffer learns the type and byte size, then a second
        /// query fills an unmanaged buffer of that size, which is converted according to the type.
        /// The type returned by the second query decides the conversion, and the buffer is always
        /// freed in the finally block.
        /// </summary>
        public Boolean TryReadValue(String valueName, out Object value)
        {
            value = null;
            var size = 0; // Initial output buffer size

            // A missing value yields a nonzero result here, so it is logged and returned as false.
            var result = RegQueryValueEx((IntPtr)this.registryHandle, valueName, null, out var type, null, ref size);

            // Continues only when the result is 0 or RerUnknownValue; every other code means the
            // type and size in hand are not usable.
            if (result is not 0 and not Registry64.RerUnknownValue)
            {
                Tracer.Warning($"Registry64.RegQueryValueEx failed: ReturnValue={result}, ValueName={valueName}");
                return false;
            }

            // Stays IntPtr.Zero on the REG_NONE and unsupported-type paths, so the finally block
            // frees only what a case allocated.
            IntPtr buffer = IntPtr.Zero;

            try
            {
                switch (type)
                {
                    case Registry64.RegDword: // 32-bit value
                    case Registry64.RegQword: // 64-bit value
                        buffer = Marshal.AllocHGlobal(size);
                        result = RegQueryValueEx((IntPtr)this.registryHandle, valueName, null, out type, buffer, ref size);
                        if (result == 0)
                        {
                            // A REG_DWORD is boxed as Int32 and a REG_QWORD as Int64, so callers
                            // must check for both types.
                            value = Registry64.RegDword == type ? Marshal.ReadInt32(buffer) : Marshal.ReadInt64(buffer);
                            return true;
                        }
                        break;

                    case Registry64.RegSz: // Unicode nul terminated string
                    case Registry64.RegExpandSz: // Unicode nul terminated string(with environment variable references)
                        buffer = Marshal.AllocHGlobal(size);
                        result = RegQueryValueEx((IntPtr)this.registryHandle, valueName, null, out type, buffer, ref size);
                        if (result == 0)
                        {
                            var text = Marshal.PtrToStringUni(buffer);
                            // Only REG_EXPAND_SZ is expanded, e.g. "%SystemRoot%\x" becomes the
                            // current process's value of that variable followed by "\x"; REG_SZ
                            // text is returned unchanged.
                            value = Registry64.RegExpandSz == type ? Environment.ExpandEnvironmentVariables(text) : text;
                            return true;
                        }
                        break;

                    case Registry64.RegMultiSz: // Multiple Unicode strings
                        buffer = Marshal.AllocHGlobal(size);
                        result = RegQueryValueEx((IntPtr)this.registryHandle, valueName, null, out type, buffer, ref size);
                        if (result == 0)
                        {
                            // Copies all size bytes, including the terminating nulls, so the
                            // decoded text ends in null characters.
                            var bytes = new Byte[size]; // Byte array to receive the null-terminated strings
                            Marshal.Copy(buffer, bytes, 0, size);
                            var text = Encoding.Unicode.GetString(bytes); // The last two bytes returned for a REG_MULTI_SZ value type is Unicode nul ('\0')
                            // Empty entries are removed, so UTF-16 "a\0b\0\0" becomes ["a", "b"];
                            // an empty string stored inside the list is dropped as well.
                            value = text.Split('\0', StringSplitOptions.RemoveEmptyEntries);
                            return true;
                        }
                        break;

                    case Registry64.RegBinary: // Free form binary
                        buffer = Marshal.AllocHGlobal(size);
                        result = RegQueryValueEx((IntPtr)this.registryHandle, valueName, null, out type, buffer, ref size);
                        if (result == 0)
                        {
                            var bytes = new Byte[size]; // Byte array to receive the binary data
                            Marshal.Copy(buffer, bytes, 0, size);
                            value = bytes;
                            return true;
                        }
                        break;

                    // Succeeds with a null value and allocates no buffer, so a REG_NONE value
                    // cannot be told apart from a null result except by the returned true.
                    case Registry64.RegNone: // No value type
                        value = null;
                        return true;

                    default: // Unsupported value type
                        Tracer.Warning($"Registry64.RegQueryValueEx failed: ValueType={type}, ValueName={valueName}");
                        return false;
                }
            }
            finally
            {
                // Runs after every return inside the try as well, so each allocated buffer is
                // freed exactly once.
                if (buffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }

            // Reached only when a case's second query returns nonzero and that case breaks out of
            // the switch.
            Tracer.Warning($"Registry64.RegQueryValueEx failed: ReturnValue={result}, ValueName={valueName}");
            return false;
        }

        [DllImport("advapi32.dll", EntryPoint = "RegSetValueEx", CharSet = CharSet.Auto)]
        private static extern Int32 RegSetValueEx(IntPtr hKey, String lpValueName, Int32 reserved, Int32 dwType, IntPtr lpData, Int32 cbData);

        /// <summary>
        /// Maps the .NET type to a registry type: String to REG_SZ, Int32/UInt32 to REG_DWORD,
        /// Int64/UInt64 to REG_QWORD, and null to REG_NONE. Any other type, such as Byte[] or
        /// String[], is logged and returns false without a native call.
        /// </summary>
        public Boolean WriteValue(String valueName, Object value)
        {
            Int32 type;
            IntPtr data;
            Int32 length;

            if (value is String s)
            {
                type = Registry64.RegSz;
                data = Marshal.StringToHGlobalUni(s);
                // The byte count includes the terminating null: "abc" gives (3 + 1) * 2 = 8 bytes,
                // since the default char size is 2 on Windows.
                length = (s.Length + 1) * Marshal.SystemDefaultCharSize;
            }
            else if (value is Int32 or UInt32)
            {
                type = Registry64.RegDword;
                length = sizeof(Int32);
                data = Marshal.AllocHGlobal(length);
                // The unchecked cast keeps the bit pattern of an unsigned value, e.g. UInt32
                // 4294967295 is stored as Int32 -1 (0xFFFFFFFF).
                Marshal.WriteInt32(data, value is Int32 i ? i : unchecked((Int32)(UInt32)value));
            }
            else if (value is Int64 or UInt64)
            {
                type = Registry64.RegQword;
                length = sizeof(Int64);
                data = Marshal.AllocHGlobal(length);
                Marshal.WriteInt64(data, value is Int64 l ? l : unchecked((Int64)(UInt64)value));
            }
            else if (value == null)
            {
                // Writes an empty REG_NONE value with a zero pointer and zero length, and nothing
                // is allocated.
                type = Registry64.RegNone;
                data = IntPtr.Zero;
                length = 0;
            }
            else
            {
                Tracer.Warning($"Registry64.WriteValue failed: Unsupported value type: ValueType={value?.GetType().Name}, ValueName={valueName}");
                return false;
            }

            try
            {
                // Writes into this instance's open key; an instance opened read-only gets a
                // nonzero result here and returns false.
                var result = Registry64.RegSetValueEx((IntPtr)this.registryHandle, valueName, 0, type, data, length);
                if (result != 0)
                {
                    Tracer.Warning($"Registry64.RegSetValueEx failed: ReturnValue={result}, ValueName={valueName}");
                    return false;
                }

                return true;
            }
            finally
            {
                // Frees the unmanaged copy after the native call whether it succeeded or not; the
                // null case allocated nothing and is skipped.
                if (data != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(data);
                }
            }
        }

        [DllImport("advapi32.dll", EntryPoint = "RegDeleteValue", CharSet = CharSet.Auto)]
        private static extern Int32 RegDeleteValue(IntPtr hKey, String lpValueName);

        /// <summary>
        /// Unlike DeleteSubKey, there is no existence check, so deleting a missing value gives a
        /// nonzero result and returns false with a warning.
        /// </summary>
        public Boolean DeleteValue(String valueName)
        {
            var result = Registry64.RegDeleteValue((IntPtr)this.registryHandle, valueName);
            if (result == 0)
            {
                return true;
            }
            else
            {
                Tracer.Warning($"Registry64.RegDeleteValue failed: ReturnValue={result}, ValueName={valueName}");
                return false;
            }
        }

        [DllImport("advapi32", EntryPoint = "RegQueryInfoKey", CharSet = CharSet.Auto)]
        private static extern Int32 RegQueryInfoKey(
                                                    IntPtr hKey,
                                                    StringBuilder lpClass,
                                                    Int32[] lpcbClass,
                                                    IntPtr lpReserved,
                                                    ref Int32 lpcSubKeys,
                                                    Int32[] lpcbMaxSubKeyLen,
                                                    Int32[] lpcbMaxClassLen,
                                                    ref Int32 lpcValues,
                                                    Int32[] lpcbMaxValueNameLen,
                                                    Int32[] lpcbMaxValueLen,
                                                    Int32[] lpcbSecurityDescriptor,
                                                    Int32[] lpftLastWriteTime);

        [DllImport("advapi32", EntryPoint = "RegEnumKeyEx", CharSet = CharSet.Auto)]
        private static extern Int32 RegEnumKeyEx(
                                                 IntPtr hKey,
                                                 Int32 dwIndex,
                                                 StringBuilder lpName,
                                                 ref Int32 lpcName,
                                                 Int32[] lpReserved,
                                                 StringBuilder lpClass,
                                                 Int32[] lpcbClass,
                                                 Int64[] lpftLastWriteTime);

        /// <summary>
        /// Returns null on any native failure and an empty array when there are no subkeys. The
        /// count is read first and each index is then enumerated in order, so the result holds
        /// names in the order the API reports them.
        /// </summary>
        public String[] GetSubKeyNames()
        {
            var subKeyCount = 0;
            var valueCount = 0;
            int result;

            // Only the subkey and value counts are requested; every other output is passed as null
            // or IntPtr.Zero so that it is not filled.
            result = RegQueryInfoKey((IntPtr)this.registryHandle, null, null, IntPtr.Zero, ref subKeyCount, null, null, ref valueCount, null, null, null, null);
            if (result != 0)
            {
                Tracer.Warning($"Registry64.RegQueryInfoKey failed: ReturnValue={result}");
                return null;
            }

            // Sized from the reported count; if keys are added during enumeration, names past that
            // count are not returned.
            var subKeyNames = new String[subKeyCount];
            if (subKeyCount == 0)
            {
                return subKeyNames; // No sub-keys;
            }

            // One builder is reused for every name; its capacity of 256 characters bounds the
            // longest name that can be enumerated.
            var subKeyName = new StringBuilder(256);
            for (var index = 0; index < subKeyCount; index++)
            {
                // The length is reset to the capacity on each pass because RegEnumKeyEx overwrites
                // it with the length of the name it returned.
                var subKeyNameLength = subKeyName.Capacity;
                result = RegEnumKeyEx((IntPtr)this.registryHandle, index, subKeyName, ref subKeyNameLength, null, null, null, null);
                if (result != 0)
                {
                    Tracer.Warning($"Registry64.RegQueryInfoKey failed: ReturnValue={result}");
                    return null;
                }

                subKeyNames[index] = subKeyName.ToString();
            }

            return subKeyNames;
        }

        /// <summary>
        /// Closes the key handle whether called from Dispose or from the finalizer, and then clears
        /// the reference so that the handle cannot be closed twice.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (this.isDisposed)
            {
                return;
            }

            // The null-conditional guard covers the case where the field was never assigned.
            this.registryHandle?.Dispose();
            this.registryHandle = null;
            this.isDisposed = true;
        }

        ~Registry64()
        {
            this.Dispose(disposing: false);
        }

        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// SafeHandle whose invalid value is -1 and which owns its handle, so ReleaseHandle
        /// (RegCloseKey) runs when it is disposed or finalized.
        /// </summary>
        private class RegistryHandle : SafeHandle
        {
            [DllImport("advapi32", EntryPoint = "RegCloseKey")]
            private static extern Int32 RegCloseKey(IntPtr hKey);

            [DllImport("advapi32", EntryPoint = "RegOpenKeyEx", CharSet = CharSet.Auto)]
            private static extern Int32 RegOpenKeyEx(IntPtr hKey, String lpSubKey, UInt32 ulOptions, Int32 samDesired, out IntPtr phkResult);

            /// <summary>
            /// Takes ownership of a handle that is already open, such as the one from
            /// RegCreateKeyEx, so that disposing the wrapper closes it.
            /// </summary>
            public RegistryHandle(IntPtr handle)
                : base(new IntPtr(-1), ownsHandle: true)
            {
                this.SetHandle(handle);
            }

            /// <summary>
            /// Unlike Registry64, this overload defaults to read-write. On an open failure it logs
            /// and returns, leaving the handle at -1, so callers must check IsInvalid instead of
            /// catching an exception.
            /// </summary>
            public RegistryHandle(Registry64Hive registryHive, String registryPath, Boolean readOnly = false)
                : base(new IntPtr(-1), ownsHandle: true)
            {
                // A 64-bit process already sees the 64-bit view; only a 32-bit process needs the
                // flag to avoid redirection to the 32-bit view.
                var wow64 = Environment.Is64BitProcess ? 0 : Registry64.KeyWow64_64Key;
                var access = readOnly == true ? Registry64.KeyRead : Registry64.KeyRead | Registry64.KeyWrite;
                // The hive enum value is cast straight to the root key handle, and registryPath is
                // opened relative to it.
                var result = RegOpenKeyEx((IntPtr)registryHive, registryPath, ulOptions: 0, wow64 | access, out var handle);
                if (result != 0)
                {
                    Tracer.Warning($"Registry64.RegistryHandle.RegOpenKeyEx: ReturnValue={result}, RegistryHive={registryHive}, Registrykey={registryPath}");
                    return;
                }

                this.SetHandle(handle);
            }

            public static explicit operator IntPtr(RegistryHandle registryHandle)
            {
                return registryHandle.handle;
            }

            /// <summary>
            /// Both 0 and -1 count as invalid: -1 is the value left when opening fails, and 0 is
            /// treated the same way.
            /// </summary>
            public override Boolean IsInvalid => this.handle.ToInt64() == 0 || this.handle.ToInt64() == -1;

            /// <summary>
            /// Reports success only when RegCloseKey returns 0.
            /// </summary>
            protected override Boolean ReleaseHandle()
            {
                return RegistryHandle.RegCloseKey(this.handle) == 0;
            }
        }
    }
}
