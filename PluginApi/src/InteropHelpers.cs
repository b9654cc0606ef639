/*
 * Builds Objective-C NSArray objects from managed strings or raw object pointers, and declares
 * CoreFoundation socket and libc close imports with their constants, structs and enums. The string
 * path converts each string with ToNSString and passes the resulting pointer array to the pointer
 * overload. That overload copies the pointers into an unmanaged C array, sends
 * arrayWithObjects:count: to the NSArray class and frees the buffer. The To… wrappers turn a
 * failed Try… into IntPtr.Zero.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

internal static partial class InteropHelpers
{
    public static IntPtr ToNSString(string aText)
    {
        if (!InteropHelpers.TryGetNSString(aText, out var lNSString))
        {
            return IntPtr.Zero;
        }

        return lNSString;
    }

    /// <summary>
    /// Makes an autoreleased NSString from the UTF-8 form of the text. A null text, or a failed
    /// send, gives false with IntPtr.Zero.
    /// </summary>
    public static bool TryGetNSString(string aText, out IntPtr lNSString)
    {
        lNSString = IntPtr.Zero;

        if (aText is null)
        {
            return false;
        }

        // stringWithUTF8String: copies the bytes, so the buffer is freed right after the send.
        IntPtr lUtf8 = Marshal.StringToCoTaskMemUTF8(aText);
        try
        {
            lNSString = ObjectiveCRuntime.MessageSendIntPtr(ObjectiveCRuntime.GetClass("NSString"), "stringWithUTF8String:", lUtf8);
        }
        finally
        {
            Marshal.FreeCoTaskMem(lUtf8);
        }

        return lNSString != IntPtr.Zero;
    }

    public static IntPtr ToNSArray(IntPtr[] lPointers)
    {
        if (!TryGetNSArray(lPointers, out var lArray))
        {
            return IntPtr.Zero;
        }

        return lArray;
    }

    public static bool TryGetNSArray(IntPtr[] lPointers, out IntPtr lArray)
    {
        // Set before the null check so that the out value is zero on every failing path.
        lArray = IntPtr.Zero;

        if (lPointers is null)
        {
            return false;
        }

        // The buffer has one pointer-sized slot per element; three pointers in a 64-bit process
        // take 24 bytes, with element i written at offset i * 8.
        IntPtr lPtrArray = Marshal.AllocHGlobal(lPointers.Length * IntPtr.Size);

        for (Int32 i = 0; i < lPointers.Length; i++)
        {
            Marshal.WriteIntPtr(lPtrArray, i * IntPtr.Size, lPointers[i]);
        }

        // The buffer serves only as the C array argument for this selector, and the element count
        // is passed alongside it.
        var lResult = ObjectiveCRuntime.MessageSendIntPtr(ObjectiveCRuntime.GetClass("NSArray"), "arrayWithObjects:count:", lPtrArray, lPointers.Length);

        // The buffer is freed once the send returns, and the result is passed back as-is, so any
        // non-null input yields true whatever the send produced.
        Marshal.FreeHGlobal(lPtrArray);
        lArray = lResult;

        return true;
    }

    public static IntPtr ToNSArray(String[] lStrings)
    {
        if (!TryGetNSArray(lStrings, out var lArray))
        {
            return IntPtr.Zero;
        }

        return lArray;
    }

    public static bool TryGetNSArray(String[] lStrings, out IntPtr lArray)
    {
        IntPtr[] lPointers;

        if (lStrings is null)
        {
            // A null array is passed on as null so that the pointer overload reports failure.
            lPointers = null;
        }
        else
        {
            // Each string is converted independently, and a string that ToNSString cannot convert
            // contributes IntPtr.Zero to the pointer array.
            lPointers = lStrings.Select(aString => InteropHelpers.ToNSString(aString)).ToArray();
        }

        return TryGetNSArray(lPointers, out lArray);
    }

    public static class NativeMethods
    {
        private const String CF_LIB = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";
        private const String SYSTEM_LIB = "libc";

        public const UInt32 kCFStringEncodingMacRoman = 0;

        public const Int32 AF_INET = 2;
        public const Int32 SOCK_STREAM = 1;
        public const Int32 IPPROTO_TCP = 6;

        /// <summary>
        /// With Pack = 1 these fields take 16 bytes: 1 length byte, 1 family byte, 2 port bytes, 4
        /// address bytes and 8 padding bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct sockaddr
        {
            public Byte SockAddrLen;
            public Byte SockAddrFamily;
            public UInt16 SockAddrPort;

            public InteropHelpers.NativeMethods.in_addr SockAddrInAddr;

            /// <summary>
            /// ByValArray with SizeConst = 8 places these bytes inline in the struct rather than as
            /// a pointer.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Byte[] SockAddrZero;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct in_addr
        {
            public UInt32 SockAddrIn;
        }

        [DllImport(CF_LIB, EntryPoint = "CFDataCreate")]
        public static extern IntPtr CFDataCreate(IntPtr aAllocator, IntPtr aBytes, IntPtr aLength);

        [DllImport(CF_LIB, EntryPoint = "CFSocketCreate")]
        public static extern IntPtr CFSocketCreate(IntPtr aAllocator, Int32 aProtocolFamily, Int32 aSocketType, Int32 aProtocol, CFSocketCallBackTypes aCallBackTypes, IntPtr aCallout, IntPtr aContext);

        [DllImport(CF_LIB, EntryPoint = "CFSocketSetAddress")]
        public static extern CFSocketError CFSocketSetAddress(IntPtr aSocket, IntPtr aAddress);

        [DllImport(CF_LIB, EntryPoint = "CFSocketGetSocketFlags")]
        public static extern CFSocketFlags CFSocketGetSocketFlags(IntPtr aSocket);

        [DllImport(CF_LIB, EntryPoint = "CFSocketSetSocketFlags")]
        public static extern void CFSocketSetSocketFlags(IntPtr aSocket, CFSocketFlags aFlags);

        [DllImport(CF_LIB, EntryPoint = "CFSocketInvalidate")]
        public static extern void CFSocketInvalidate(IntPtr aSocket);

        [DllImport(CF_LIB, EntryPoint = "CFSocketGetNative")]
        public static extern IntPtr CFSocketGetNative(IntPtr aSocket);

        [DllImport(CF_LIB, EntryPoint = "CFSocketCopyAddress")]
        public static extern IntPtr CFSocketCopyAddress(IntPtr aSocket);

        [DllImport(CF_LIB, EntryPoint = "CFDataGetBytePtr")]
        public static extern IntPtr CFDataGetBytePtr(IntPtr aPointer);

        /// <summary>
        /// Under Core Foundation's Create Rule the caller owns objects returned by CFDataCreate,
        /// CFSocketCreate and CFSocketCopyAddress, so each one needs a matching CFRelease.
        /// </summary>
        [DllImport(CF_LIB, EntryPoint = "CFRelease")]
        public static extern void CFRelease(IntPtr aObject);

        [DllImport(SYSTEM_LIB, EntryPoint = "close")]
        public static extern IntPtr close(IntPtr aHandle);

        public enum CFSocketCallBackTypes
        {
            kCFSocketReadCallBack = 1,
            kCFSocketAcceptCallBack = 2,
            kCFSocketDataCallBack = 3,
            kCFSocketConnectCallBack = 4,
            kCFSocketWriteCallBack = 8
        }

        /// <summary>
        /// These values combine bitwise, so the current set can be read with
        /// CFSocketGetSocketFlags, changed bit by bit and written back with CFSocketSetSocketFlags.
        /// </summary>
        public enum CFSocketFlags
        {
            kCFSocketAutomaticallyReenableReadCallBack = 1,
            kCFSocketAutomaticallyReenableAcceptCallBack = 0x2,
            kCFSocketAutomaticallyReenableDataCallBack = 0x3,
            kCFSocketAutomaticallyReenableWriteCallBack = 0x8,
            kCFSocketLeaveErrors = 0x40,
            kCFSocketCloseOnInvalidate = 0x80,
        }

        public enum CFSocketError
        {
            kCFSocketTimeout = -2,
            kCFSocketError = -1,
            kCFSocketSuccess = 0
        }
    }
}
