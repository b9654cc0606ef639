/*
 * Turns managed strings and pointer arrays into Objective-C NSString and NSArray handles,
 * returning zero when conversion or creation fails. It also declares CoreFoundation socket and
 * data bindings alongside BSD socket constants. The pointer-array path copies the handles into a
 * temporary unmanaged buffer, passes it to NSArray's arrayWithObjects:count:, then frees the
 * buffer. The string-array path converts each string with ToNSString first and then uses the
 * pointer-array path.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

internal static partial class MarshalHelper
{
    /// <summary>
    /// Gives the handle from InteropHelpers.TryGetNSString, or zero when that helper reports
    /// failure.
    /// </summary>
    public static IntPtr ToNSString(string value)
    {
        if (!InteropHelpers.TryGetNSString(value, out var nsString)) return IntPtr.Zero;
        return nsString;
    }

    public static IntPtr ToNSArray(IntPtr[] value)
    {
        // A zero result covers both a null input array and a failed NSArray creation.
        if (!TryGetNSArray(value, out var nsArray)) return IntPtr.Zero;
        return nsArray;
    }

    public static bool TryGetNSArray(IntPtr[] value, out IntPtr nsArray)
    {
        nsArray = IntPtr.Zero;
        if (value == null) return false;
        // Each slot holds one pointer, so three elements on a 64-bit process need 24 bytes, with
        // element i written at offset i * 8.
        var buffer = Marshal.AllocHGlobal(value.Length * IntPtr.Size);
        for (var i = 0; i < value.Length; i++)
        {
            Marshal.WriteIntPtr(buffer, i * IntPtr.Size, value[i]);
        }

        // The buffer only has to stay alive for this call, because the array is built from the
        // pointers read here; that is why it can be freed right after.
        var result = ObjectiveCRuntime.MessageSendIntPtr(ObjectiveCRuntime.GetClass("NSArray"), "arrayWithObjects:count:", buffer, value.Length);
        Marshal.FreeHGlobal(buffer);
        nsArray = result;
        // nsArray is set even on failure, so callers see zero in that case.
        return result != IntPtr.Zero;
    }

    public static IntPtr ToNSArray(string[] value)
    {
        if (!TryGetNSArray(value, out var nsArray)) return IntPtr.Zero;
        return nsArray;
    }

    /// <summary>
    /// Strings that ToNSString cannot convert become zero entries in the pointer array rather than
    /// stopping the conversion.
    /// </summary>
    public static bool TryGetNSArray(string[] value, out IntPtr nsArray)
    {
        // A null array stays null through ?., so this returns false with nsArray set to zero.
        return TryGetNSArray(value?.Select(ToNSString).ToArray(), out nsArray);
    }

    public static class ObjCRuntime
    {
        private const string LibObjC = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";
        private const string LibSystem = "libc";

        // Address families
        public const int AF_INET = 2;

        // Socket types
        public const int SOCK_STREAM = 1;

        // Protocols
        public const int IPPROTO_TCP = 6;

        // Addresses
        public const uint INADDR_ANY = 0u;

        public enum CFSocketCallBackType : int
        {
            kCFSocketReadCallBack = 1,
            kCFSocketAcceptCallBack = 2,
            kCFSocketDataCallBack = 3,
            kCFSocketConnectCallBack = 4,
            kCFSocketWriteCallBack = 8
        }

        public enum CFSocketFlags : int
        {
            kCFSocketAutomaticallyReenableReadCallBack = 1,
            kCFSocketAutomaticallyReenableAcceptCallBack = 2,
            kCFSocketAutomaticallyReenableDataCallBack = 3,
            kCFSocketAutomaticallyReenableWriteCallBack = 8,
            kCFSocketCloseOnInvalidate = 128,
            kCFSocketAddToRunLoop = 128
        };

        public enum CFSocketError : int
        {
            kCFSocketTimeout = -2,
            kCFSocketError = -1,
            kCFSocketSuccess = 0,
        };

        /// <summary>
        /// Uses the BSD layout: a length byte, a family byte, port, address, then 8 padding bytes
        /// inlined by ByValArray, for 16 bytes in all; port and address are read in network byte
        /// order.
        /// </summary>
        public struct sockaddr_in
        {
            public byte sin_len;
            public byte sin_family;
            public ushort sin_port;
            public in_addr sin_addr;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] sin_zero;
        }

        public struct in_addr
        {
            public uint s_addr;
        }

        /// <summary>
        /// The length is passed as IntPtr to match the pointer-sized CFIndex.
        /// </summary>
        [DllImport(LibObjC, EntryPoint = "CFDataCreate")]
        public static extern IntPtr CFDataCreate(IntPtr allocator, IntPtr bytes, IntPtr length);

        [DllImport(LibObjC, EntryPoint = "CFSocketCreate")]
        public static extern IntPtr CFSocketCreate(IntPtr allocator, int protocolFamily, int socketType, int protocol, CFSocketCallBackType callBackTypes, IntPtr callout, IntPtr context);

        [DllImport(LibObjC, EntryPoint = "CFSocketSetAddress")]
        public static extern CFSocketError CFSocketSetAddress(IntPtr socket, IntPtr address);

        [DllImport(LibObjC, EntryPoint = "CFSocketGetSocketFlags")]
        public static extern CFSocketFlags CFSocketGetSocketFlags(IntPtr socket);

        [DllImport(LibObjC, EntryPoint = "CFSocketSetSocketFlags")]
        public static extern void CFSocketSetSocketFlags(IntPtr socket, CFSocketFlags flags);

        [DllImport(LibObjC, EntryPoint = "CFSocketInvalidate")]
        public static extern void CFSocketInvalidate(IntPtr socket);

        [DllImport(LibObjC, EntryPoint = "CFSocketGetNative")]
        public static extern IntPtr CFSocketGetNative(IntPtr socket);

        /// <summary>
        /// The returned CFData follows the Copy rule, so the caller owns it and must CFRelease it.
        /// Pointers from CFDataGetBytePtr are only valid while that data is alive.
        /// </summary>
        [DllImport(LibObjC, EntryPoint = "CFSocketCopyAddress")]
        public static extern IntPtr CFSocketCopyAddress(IntPtr socket);

        [DllImport(LibObjC, EntryPoint = "CFDataGetBytePtr")]
        public static extern IntPtr CFDataGetBytePtr(IntPtr data);

        [DllImport(LibObjC, EntryPoint = "CFRelease")]
        public static extern void CFRelease(IntPtr cf);

        [DllImport(LibSystem, EntryPoint = "close")]
        public static extern IntPtr close(IntPtr handle);
    }
}
