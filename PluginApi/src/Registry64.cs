/*
 * Wraps the native registry API so callers can open a key under a Registry64Hive and path, then
 * test, create, enumerate and delete sub-keys and read, write and delete values, always in the
 * 64-bit registry view. Each static method opens a short-lived Registry64 instance in a using
 * block, makes one instance call, and turns any exception into a false, null or empty result,
 * logging most of them through Tracer.Warning. An instance owns a SafeRegistryHandle opened in its
 * constructor, and every instance call passes that raw handle to an advapi32 function. Native
 * status codes other than success are logged and reported as false or null rather than thrown.
 * Reads return integers as Int64, strings and multi-strings as String and String[], and binary
 * data as Byte[]; writes accept strings, 32- and 64-bit integers, or null.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace Zalbevan
{
    /// <summary>
    /// The constructor throws if the key can't be opened, so every live instance holds a valid
    /// handle until Dispose.
    /// </summary>
    public class Registry64 : IDisposable
    {
        #region Public API

        /// <summary>
        /// Joins with a single backslash and no trimming, so "SOFTWARE" and "Vendor" give
        /// "SOFTWARE\Vendor", while "SOFTWARE\" and "Vendor" give a doubled separator.
        /// </summary>
        public static string Combine(string path1, string path2)
        {
            return String.Concat(path1, @"\", path2);
        }

        /// <summary>
        /// Delegates to an overload that also yields an out result, which this one discards;
        /// defaultValue is passed through unchanged.
        /// </summary>
        public static bool CreateSubKey(Registry64Hive registryHive, string registryPath, string keyName, string  defaultValue = null)
        {
            return Registry64.CreateSubKey(registryHive, registryPath, keyName, out _, defaultValue);
        }

        /// <summary>
        /// The parent key is opened with write access and must exist. An existing sub-key counts
        /// as success with keyCreated false. A non-null defaultValue is written as the sub-key's
        /// unnamed default value.
        /// </summary>
        public static bool CreateSubKey(Registry64Hive registryHive, string registryPath, string keyName, out bool keyCreated, string defaultValue = null)
        {
            keyCreated = false;
            try
            {
                using (var registry = new Registry64(registryHive, registryPath, readOnly: false))
                {
                    var keyExisted = registry.SubKeyExists(keyName);
                    if (!registry.CreateSubKey(keyName))
                    {
                        return false;
                    }

                    keyCreated = !keyExisted;
                }

                return defaultValue == null || Registry64.WriteValue(registryHive, Registry64.Combine(registryPath, keyName), String.Empty, defaultValue);
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $@"{nameof(Registry64.CreateSubKey)}(hive = {registryHive}, path = ""{registryPath}"", key = ""{keyName}"")");
                return false;
            }
        }

        /// <summary>
        /// The parent key is opened with write access because the removal goes through that handle;
        /// a missing parent makes the constructor throw, which is logged and reported as false.
        /// </summary>
        public static bool DeleteSubKey(Registry64Hive registryHive, string registryPath, string keyName)
        {
            try
            {
                using (var registry = new Registry64(registryHive, registryPath, readOnly: false))
                {
                    return registry.DeleteSubKey(keyName);
                }
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $@"{nameof(Registry64.DeleteSubKey)}(hive = {registryHive}, path = ""{registryPath}"", key = ""{keyName}"")");
                return false;
            }
        }

        /// <summary>
        /// Any failure, including a parent key that can't be opened, reads as "does not exist" and
        /// nothing is logged.
        /// </summary>
        public static bool SubKeyExists(Registry64Hive registryHive, string registryPath, string keyName)
        {
            try
            {
                using (var registry = new Registry64(registryHive, registryPath))
                {
                    return registry.SubKeyExists(keyName);
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Like SubKeyExists, an unopenable key silently yields false.
        /// </summary>
        public static bool ValueExists(Registry64Hive registryHive, string registryPath, string valueName)
        {
            try
            {
                using (var registry = new Registry64(registryHive, registryPath))
                {
                    return registry.ValueExists(valueName);
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null both when the read fails and when the value exists with type REG_NONE, so
        /// callers can't tell those cases apart here.
        /// </summary>
        public static object ReadValue(Registry64Hive registryHive, string registryPath, string valueName)
        {
            if (!Registry64.TryReadValue(registryHive, registryPath, valueName, out var value))
            {
                return null;
            }

            return value;
        }

        /// <summary>
        /// value is always assigned, null on every failure path, so callers may use it without
        /// checking the return first.
        /// </summary>
        public static bool TryReadValue(Registry64Hive registryHive, string registryPath, string valueName, out object value)
        {
            try
            {
                using (var registry = new Registry64(registryHive, registryPath))
                {
                    return registry.TryReadValue(valueName, out value);
                }
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $@"{nameof(Registry64.TryReadValue)}(hive = {registryHive}, path = ""{registryPath}"", valye = ""{valueName}"")");
                value = null;
                return false;
            }
        }

        /// <summary>
        /// Opens the key with write access; the key itself must already exist, since this path
        /// never creates it.
        /// </summary>
        public static bool WriteValue(Registry64Hive registryHive, string registryPath, string valueName, object value)
        {
            try
            {
                using (var registry = new Registry64(registryHive, registryPath, readOnly: false))
                {
                    return registry.WriteValue(valueName, value);
                }
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $@"{nameof(Registry64.WriteValue)}(hive = {registryHive}, path = ""{registryPath}"", value = ""{valueName}"")");
                return false;
            }
        }

        public static bool DeleteValue(Registry64Hive registryHive, string registryPath, string valueName)
        {
            try
            {
                using (var registry = new Registry64(registryHive, registryPath, readOnly: false))
                {
                    return registry.DeleteValue(valueName);
                }
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $@"{nameof(Registry64.DeleteValue)}(hive = {registryHive}, path = ""{registryPath}"", value = ""{valueName}"")");
                return false;
            }
        }

        /// <summary>
        /// The instance method returns null on a native failure; the ?? turns that into an empty
        /// array so callers always get a non-null result.
        /// </summary>
        public static string[] GetSubKeyNames(Registry64Hive registryHive, string registryPath)
        {
            try
            {
                using (var registry = new Registry64(registryHive, registryPath))
                {
                    return registry.GetSubKeyNames() ?? Array.Empty<string>();
                }
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $@"{nameof(Registry64.GetSubKeyNames)}(hive = {registryHive}, path = ""{registryPath}"")");
                return Array.Empty<string>();
            }
        }

        public Registry64Hive RegistryHive => this.registryHive;

        public string RegistryPath => this.registryPath;

        #endregion

        /// <summary>
        /// Native codes used when creating keys, interpreting status results and tagging value
        /// types in RegQueryValueEx and RegSetValueEx calls.
        /// </summary>
        private const Int32 REG_OPTION_NON_VOLATILE = 0x0000;
        private const Int32 ERROR_FILE_NOT_FOUND = 0x00000002;
        private const Int32 ERROR_MORE_DATA = 234;
        private const Int32 REG_NONE = 0; 
        private const Int32 REG_SZ = 1; 
        private const Int32 REG_EXPAND_SZ = 2;
        private const Int32 REG_BINARY = 3; 
        private const Int32 REG_DWORD = 4; 
        private const Int32 REG_MULTI_SZ = 7;
        private const Int32 REG_QWORD = 11; 

        #region SafeRegistryHandle 

        /// <summary>
        /// Closes the native key through RegCloseKey when released, and treats both 0 and -1 as "no
        /// key".
        /// </summary>
        private class SafeRegistryHandle : SafeHandle
        {
            #region Private API

            private const Int32 ERROR_SUCCESS = 0;
            private const Int32 KEY_WOW64_64KEY = 0x0100;
            private const Int32 KEY_WOW64_32KEY = 0x0200;
            /// <summary>
            /// Access masks chosen by the readOnly flag; the WOW64 flag is ORed on top of one of
            /// these.
            /// </summary>
            private const Int32 KEY_READ = 0x00020019;
            private const Int32 KEY_WRITE = 0x00020006;
            private const Int32 DELETE = 0x00010000;

            [DllImport("advapi32")]
            private static extern Int32 RegCloseKey(IntPtr registryHandle);

            [DllImport("advapi32", CharSet = CharSet.Auto)]
            private static extern Int32 RegOpenKeyEx(IntPtr registryHandle, String subKeyName, UInt32 reserved, 
                                                     Int32 keyAccessRights, out IntPtr resultHandle);

            #endregion Private API

            #region Public API

            /// <summary>
            /// Wraps a handle that was already obtained elsewhere; the base gets -1 as its invalid
            /// marker before SetHandle replaces it.
            /// </summary>
            public SafeRegistryHandle(IntPtr predefinedRegistryHandle)
                      : base(new IntPtr(-1), true)
            {
                this.SetHandle(predefinedRegistryHandle);
            }

            /// <summary>
            /// On failure the handle stays at the -1 marker set by the base call, so IsInvalid
            /// becomes true and the caller must check it.
            /// </summary>
            public SafeRegistryHandle(Registry64Hive registryHive, String subKeyPath, Boolean readOnly)
                      : base(new IntPtr(-1), true)
            {
                // Check 64-bit process
                var registryView64 = Environment.Is64BitProcess ? 0 : KEY_WOW64_64KEY;
                // readOnly false requests read, write and delete rights, which RegDeleteTree
                // needs on the parent handle.
                var keyAccessRights = readOnly ? KEY_READ : (KEY_READ | KEY_WRITE | DELETE);

                // The hive enum value is passed as the root handle, so its numeric values must be
                // the predefined root key handles.
                var result = SafeRegistryHandle.RegOpenKeyEx((Int32)registryHive, subKeyPath, 0x00000000, registryView64 | keyAccessRights, out var registryHandle);
                if (result != 0)
                {
                    Tracer.Warning($@"{nameof(SafeRegistryHandle)} ctor: RegOpenKeyEx failed with {result} (hive = {registryHive}, subKeyPath = ""{subKeyPath}"")");
                }
                else
                {
                    this.SetHandle(registryHandle);
                }
            }

            /// <summary>
            /// Hands out the raw handle without touching SafeHandle reference counting, so the
            /// returned pointer is only valid while this object has not been released.
            /// </summary>
            public static explicit operator IntPtr(SafeRegistryHandle registryHandle)
            {
                return registryHandle.handle;
            }

            /// <summary>
            /// Compares through ToInt64 so the check works the same for 32- and 64-bit pointer
            /// sizes.
            /// </summary>
            public override Boolean IsInvalid => (this.handle.ToInt64() == 0L) || (new IntPtr(-1).ToInt64() == this.handle.ToInt64());

            #endregion

            #region SafeRegistryHandle override 

            /// <summary>
            /// SafeHandle calls this at most once, on Dispose or finalization, and the return value
            /// reports whether RegCloseKey succeeded.
            /// </summary>
            protected override Boolean ReleaseHandle()
            {
                return SafeRegistryHandle.RegCloseKey(this.handle) == ERROR_SUCCESS;
            }

            #endregion
        }
            
        #endregion SafeRegistry
    
        #region Registry64: Instance API 

        #region Private API

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        private static extern Int32 RegCreateKeyEx(IntPtr predefinedRegistryHandle, String subKeyPath, Int32 reserved, 
                                                   String className, Int32 options, Int32 accessRights, IntPtr securityAttributes, 
                                                   out IntPtr resultHandle, out Int32 keyCreationResult);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        private static extern Int32 RegDeleteTree(IntPtr registryHandle, String subKeyName);

        /// <summary>
        /// Two overloads share one entry point: the StringBuilder form and the IntPtr form, the
        /// latter used to read data into unmanaged buffers.
        /// </summary>
        [DllImport("advapi32", CharSet = CharSet.Auto)]
        private static extern Int32 RegQueryValueEx(IntPtr registryHandle, String valueName, Int32[] reserved, out Int32 dataType, 
                                                    System.Text.StringBuilder data, ref Int32 dataSize);

        [DllImport("advapi32", CharSet = CharSet.Auto)]
        private static extern Int32 RegQueryValueEx(IntPtr registryHandle, String valueName, Int32[] reserved, out Int32 dataType, 
                                                    IntPtr data, ref Int32 dataSize);
        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        private static extern Int32 RegSetValueEx(IntPtr registryHandle, String valueName, Int32 originalName, Int32 dataType, 
                                                  IntPtr data, Int32 dataSize);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        private static extern Int32 RegDeleteValue(IntPtr registryHandle, String valueName);

        /// <summary>
        /// Only the sub-key and value counts are requested; every other out slot is passed as null
        /// or IntPtr.Zero.
        /// </summary>
        [DllImport("advapi32", CharSet = CharSet.Auto)]
        private static extern Int32 RegQueryInfoKey(IntPtr registryHandle, System.Text.StringBuilder unused, Int32[] unused2, IntPtr unused3, ref Int32 subKeyCount, Int32[] unused4, 
                                                    Int32[] unused5, ref Int32 valueCount, Int32[] unused6, Int32[] unused7, Int32[] unused8, Int32[] unused9);

        [DllImport("advapi32", CharSet = CharSet.Auto)]
        private static extern Int32 RegEnumKeyEx(IntPtr registryHandle, Int32 subKeyIndex, System.Text.StringBuilder subKeyName, ref Int32 subKeyNameSize, 
                                                 Int32[] originalUnused, System.Text.StringBuilder unused2, Int32[] unused3, Int64[] unused4);

        #endregion Private API

        #region Public API

        /// <summary>
        /// readOnly defaults to true, so mutating calls such as WriteValue, DeleteValue or
        /// CreateSubKey need an instance opened with false.
        /// </summary>
        public Registry64(Registry64Hive registryHive, String registryPath, Boolean readOnly = true)
        {
            this.registryHandle = new SafeRegistryHandle(registryHive, registryPath, readOnly);
            if (this.registryHandle.IsInvalid)
            {
                throw new Exception($"Failed to open registry: {registryHive}\\{registryPath}");
            }

            this.registryHive = registryHive;
            this.registryPath = registryPath;
        }

        /// <summary>
        /// An existing sub-key counts as success, so repeated calls are harmless.
        /// </summary>
        public Boolean CreateSubKey(String keyName)
        {
            if (this.SubKeyExists(keyName))
            {
                return true;
            }

            // keyName is relative to this instance's key; a non-zero status is logged and reported
            // as false.
            var result = Registry64.RegCreateKeyEx((IntPtr)this.registryHandle, keyName, 0, null, REG_OPTION_NON_VOLATILE, 0, IntPtr.Zero, out var createResultHandle, out var creationResult);
            if (result != 0)
            {
                Tracer.Warning($"{nameof(CreateSubKey)}(): Error {result} creating registry sub-key \"{keyName}\"");
                return false;
            }

            new SafeRegistryHandle(createResultHandle).Dispose();
            return true;
        }

        /// <summary>
        /// A sub-key that isn't there counts as already deleted and returns true without a native
        /// call.
        /// </summary>
        public Boolean DeleteSubKey(String keyName)
        {
            if (!this.SubKeyExists(keyName))
            {
                return true;
            }

            // RegDeleteTree removes the sub-key together with all of its descendants and values.
            var result = Registry64.RegDeleteTree((IntPtr)this.registryHandle, keyName);
            if (result != 0)
            {
                Tracer.Warning($"{nameof(DeleteSubKey)}(): Error {result} deleting registry sub-key \"{keyName}\"");
                return false;
            }

            return true;
        }
    
        /// <summary>
        /// Tests existence by opening Path\keyName as a separate handle, disposed at once, and
        /// checking whether the open succeeded; an access failure also reads as absent.
        /// </summary>
        public Boolean SubKeyExists(String keyName)
        {
            using (var subKey = new SafeRegistryHandle(this.RegistryHive, Registry64.Combine(this.RegistryPath, keyName), true))
            {
                return subKey.IsInvalid == false;
            }
        }

        /// <summary>
        /// A size-only query with no buffer: status 0 means present, ERROR_FILE_NOT_FOUND means
        /// absent, and any other code is logged and also treated as absent.
        /// </summary>
        public Boolean ValueExists(String valueName)
        {
            var dwLen = 0;

            var result = Registry64.RegQueryValueEx((IntPtr)this.registryHandle, valueName, null, out var type, null, ref dwLen);
            if (result == 0)
            {
                return true;
            }
            if (result == ERROR_FILE_NOT_FOUND)
            {
                return false;
            }

            Tracer.Warning($"{nameof(ValueExists)}(): Error {result} querying value {valueName}");
            return false;
        }

        /// <summary>
        /// Every integer value comes back from TryReadValue boxed as Int64, so the Int64 check
        /// accepts both DWORD and QWORD data; a stored -1 can't be told apart from the default.
        /// </summary>
        public Int64 ReadIntegerValue(String valueName, Int64 defaultValue = -1)
        {
            if (this.TryReadValue(valueName, out var value) && (value is Int64))
            {
                return (Int64)value;
            }

            return defaultValue;
        }

        /// <summary>
        /// A missing value or one of another type yields defaultValue; REG_EXPAND_SZ values arrive
        /// already expanded.
        /// </summary>
        public String ReadStringValue(String valueName, String defaultValue = null)
        {
            if (this.TryReadValue(valueName, out var value) && ((value is String stringValue) && (stringValue != null)))
            {
                return stringValue;
            }

            return defaultValue;
        }

        /// <summary>
        /// Only REG_MULTI_SZ data produces a String[], so a plain string value falls back to
        /// defaultValue.
        /// </summary>
        public String[] ReadMultiStringValue(String valueName, String[] defaultValue = null)
        {
            if (this.TryReadValue(valueName, out var value) && ((value is String[] multiStringValue) && (multiStringValue != null)))
            {
                return multiStringValue;
            }

            return defaultValue;
        }

        /// <summary>
        /// Only REG_BINARY data produces a Byte[]; integers stored as DWORD or QWORD are not
        /// returned here.
        /// </summary>
        public Byte[] ReadBinaryValue(String valueName, Byte[] defaultValue = null)
        {
            if (this.TryReadValue(valueName, out var value) && ((value is Byte[] binaryValue) && (binaryValue != null)))
            {
                return binaryValue;
            }

            return defaultValue;
        }

        /// <summary>
        /// Works in two passes: a size-only query learns the type and byte count, then a buffer of
        /// that size is allocated and queried again.
        /// </summary>
        public Boolean TryReadValue(String valueName, out object value)
        {
            value = null;

            var dataSize = 0;

            // With no buffer, success or ERROR_MORE_DATA both mean the value exists and dataSize
            // now holds its length; anything else ends the read.
            var result = Registry64.RegQueryValueEx((IntPtr)this.registryHandle, valueName, null, out var type, null, ref dataSize);
            if ((result != 0) && (result != Registry64.ERROR_MORE_DATA))
            {
                Tracer.Warning($"{nameof(TryReadValue)}(): Query failed with error {result} for registry value {valueName}");
                return false;
            }

            var data = IntPtr.Zero;

            try
            {
                switch (type)
                {
                    // No data is fetched for REG_NONE; the value is reported as present with a
                    // null result.
                    case REG_NONE:
                        value = null;
                        return true;

                    case REG_DWORD:
                    case REG_QWORD:
                        data = Marshal.AllocHGlobal(dataSize);
                        result = Registry64.RegQueryValueEx((IntPtr)this.registryHandle, valueName, null, out type, data, ref dataSize);
                        if (result == 0)
                        {
                            // The conditional mixes int and long, so both branches box as Int64; a
                            // DWORD of 5 comes back as 5L.
                            value = (type == REG_DWORD) ? Marshal.ReadInt32(data) : Marshal.ReadInt64(data);
                            return true;
                        }
                        break;

                    case REG_SZ:
                    case REG_EXPAND_SZ:
                        data = Marshal.AllocHGlobal(dataSize);
                        result = Registry64.RegQueryValueEx((IntPtr)this.registryHandle, valueName, null, out type, data, ref dataSize);
                        if (result == 0)
                        {
                            // Reads UTF-16 up to the first NUL, so anything stored after an
                            // embedded terminator is dropped.
                            var text = Marshal.PtrToStringUni(data);
                            // Environment variables are expanded at read time, so a stored
                            // "%TEMP%\x" is returned with TEMP's current value.
                            value = (type == REG_EXPAND_SZ) ? Environment.ExpandEnvironmentVariables(text) : text;
                            return true;
                        }
                        break;

                    case REG_MULTI_SZ:
                        data = Marshal.AllocHGlobal(dataSize);
                        result = Registry64.RegQueryValueEx((IntPtr)this.registryHandle, valueName, null, out type, data, ref dataSize);
                        if (result == 0)
                        {
                            var dataBuffer = new Byte[dataSize];
                            Marshal.Copy(data, dataBuffer, 0, dataSize);

                            // dataSize is in bytes, and Unicode decoding turns every 2 bytes into
                            // one char, terminators included.
                            var multiStringText = System.Text.Encoding.Unicode.GetString(dataBuffer);
                            // Strings are NUL-separated with an extra closing NUL, so "a\0b\0\0"
                            // splits to ["a","b"]; RemoveEmptyEntries also drops any empty string
                            // inside the list.
                            value = multiStringText.Split('\0', StringSplitOptions.RemoveEmptyEntries);
                            return true;
                        }
                        break;

                    case REG_BINARY:
                        data = Marshal.AllocHGlobal(dataSize);
                        result = Registry64.RegQueryValueEx((IntPtr)this.registryHandle, valueName, null, out type, data, ref dataSize);
                        if (result == 0)
                        {
                            var binary = new Byte[dataSize];
                            Marshal.Copy(data, binary, 0, dataSize);
                            value = binary;
                            return true;
                        }
                        break;

                    // Types such as REG_LINK or resource lists are rejected and logged rather than
                    // returned in raw form.
                    default:
                        Tracer.Warning($"{nameof(TryReadValue)}(): Invalid registry value type {type} for value {valueName}");
                        return false;
                }
            }
            finally
            {
                // Runs on every exit from the switch, so each buffer allocated above is freed
                // exactly once.
                if (data != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(data);
                }
            }

            // Reached only when the second query, with the buffer, returns a non-zero status after
            // the type was accepted.
            Tracer.Warning($"{nameof(TryReadValue)}(): Fetching failed with error {result} for registy value {valueName}");
            return false;
        }

        public Boolean WriteValue(String valueName, Object value)
        {
            IntPtr data;
            Int32 dataSize;
            Int32 type;

            // The value type alone decides the registry type; any other managed type, including
            // String[] and Byte[], is rejected below.
            if (value is String stringValue)
            {
                type = Registry64.REG_SZ;
                data = Marshal.StringToHGlobalUni(stringValue);
                // The byte count includes the terminator: "abc" gives (3 + 1) × 2 = 8 bytes when
                // chars are 2 bytes.
                dataSize = (stringValue.Length + 1) * Marshal.SystemDefaultCharSize;
            }
            else if (value is Int32 || value is UInt32)
            {
                type = Registry64.REG_DWORD;
                data = Marshal.AllocHGlobal(4);
                // UInt32 is reinterpreted bit for bit, so 4294967295 is stored as 0xFFFFFFFF,
                // which is Int32 -1.
                Marshal.WriteInt32(data, value is Int32 intValue ? intValue : unchecked((Int32)(UInt32)value));
                dataSize = 4;
            }
            else if (value is Int64 || value is UInt64)
            {
                type = Registry64.REG_QWORD;
                data = Marshal.AllocHGlobal(8);
                // UInt64 is also reinterpreted, so values above Int64.MaxValue land as negative
                // Int64 with the same bits.
                Marshal.WriteInt64(data, value is Int64 longValue ? longValue : unchecked((Int64)(UInt64)value));
                dataSize = 8;
            }
            else if (value == null)
            {
                // null writes a REG_NONE value with zero bytes, which TryReadValue later reports
                // as present with a null result.
                type = Registry64.REG_NONE;
                data = IntPtr.Zero;
                dataSize = 0;
            }
            else
            {
                Tracer.Warning($"{nameof(WriteValue)}(): Invalid registry value data type {value?.GetType().Name} for value {valueName}");
                return false;
            }

            Int32 result;
            try
            {
                result = Registry64.RegSetValueEx((IntPtr)this.registryHandle, valueName, 0, type, data, dataSize);
            }
            finally
            {
                // Frees the unmanaged copy whether or not RegSetValueEx succeeded; REG_NONE
                // allocates nothing, so Zero is skipped.
                if (data != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(data);
                }
            }

            if (result != 0)
            {
                Tracer.Warning($"{nameof(WriteValue)}(): Error {result} writing registry value {valueName}");
                return false;
            }

            return true;
        }

        public Boolean DeleteValue(String valueName)
        {
            // Any non-zero status, including a value that doesn't exist, is logged and reported as
            // false.
            var result = Registry64.RegDeleteValue((IntPtr)this.registryHandle, valueName);
            if (result != 0)
            {
                Tracer.Warning($"{nameof(DeleteValue)}(): Error {result} deleting registry value {valueName}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sizes the result from the sub-key count reported by RegQueryInfoKey, then fills it by
        /// index with RegEnumKeyEx.
        /// </summary>
        public String[] GetSubKeyNames()
        {
            var subKeyCount = 0;
            var valueCount = 0;

            var result = Registry64.RegQueryInfoKey((IntPtr)this.registryHandle, null, null, IntPtr.Zero, ref subKeyCount, null, null, 
                                                    ref valueCount, null, null, null, null);
            if (result != 0)
            {
                Tracer.Warning($"{nameof(GetSubKeyNames)}(): Registry query failed: {result}");
                return null;
            }

            // With no sub-keys this returns an empty array, not null; null is kept for native
            // failures.
            var names = new String[subKeyCount];
            if (subKeyCount == 0)
            {
                return names;
            }

            // One 256-char buffer is reused for every index; a name that doesn't fit makes the
            // enumerate call fail and the method returns null.
            var nameBuffer = new System.Text.StringBuilder(256);
            for (var index = 0; index < subKeyCount; index++)
            {
                // Reset on every pass because RegEnumKeyEx overwrites dwLen with the length of the
                // name it returned.
                var dwLen = nameBuffer.Capacity;

                // If sub-keys are removed after the count was taken, a later index fails and the
                // whole call returns null.
                result = Registry64.RegEnumKeyEx((IntPtr)this.registryHandle, index, nameBuffer, ref dwLen, null, null, null, null);
                if (result != 0)
                {
                    Tracer.Warning($"{nameof(GetSubKeyNames)}(): Registry query failed: {result}");
                    return null;
                }

                names[index] = nameBuffer.ToString();
            }

            return names;
        }

        #endregion Public API

        #region IDisposable 

        /// <summary>
        /// Both the Dispose and finalizer paths release the handle; the disposed flag makes repeat
        /// calls no-ops.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (!this.disposed)
            {
                this.registryHandle?.Dispose();
                // After this the instance can't be used: the next call that converts the null
                // handle to IntPtr will throw.
                this.registryHandle = null;

                this.disposed = true;
            }
        }

        ~Registry64()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
      
        #region Instance internals

        /// <summary>
        /// Set once by Dispose and never cleared.
        /// </summary>
        private Boolean disposed;
        /// <summary>
        /// Created in the constructor and owned by this instance; only Dispose releases it.
        /// </summary>
        private SafeRegistryHandle registryHandle;
        private readonly Registry64Hive registryHive;
        private readonly String registryPath;

        #endregion
      
        #endregion Registry64: Instance API 
    }
}
