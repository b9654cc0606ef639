/*
 * The few Objective-C runtime calls the macOS interop helpers make: look up a class, register a
 * selector and send a message. objc_msgSend is declared once per argument shape it is called
 * with; NSUInteger arguments are pointer-sized, hence IntPtr.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Objective-C runtime access for InteropHelpers and MarshalHelper.
/// </summary>
internal static class ObjectiveCRuntime
{
    private const String ObjCLib = "/usr/lib/libobjc.dylib";

    /// <summary>
    /// The class object for the name, or IntPtr.Zero when no such class is loaded.
    /// </summary>
    public static IntPtr GetClass(String className) => objc_getClass(className);

    public static IntPtr GetSelector(String selectorName) => sel_registerName(selectorName);

    public static IntPtr MessageSendIntPtr(IntPtr receiver, String selectorName, IntPtr argument)
        => objc_msgSend(receiver, GetSelector(selectorName), argument);

    /// <summary>
    /// For selectors such as arrayWithObjects:count:, whose second argument is an NSUInteger.
    /// </summary>
    public static IntPtr MessageSendIntPtr(IntPtr receiver, String selectorName, IntPtr argument1, Int32 argument2)
        => objc_msgSend(receiver, GetSelector(selectorName), argument1, new IntPtr(argument2));

    [DllImport(ObjCLib, EntryPoint = "objc_getClass")]
    private static extern IntPtr objc_getClass(String className);

    [DllImport(ObjCLib, EntryPoint = "sel_registerName")]
    private static extern IntPtr sel_registerName(String selectorName);

    [DllImport(ObjCLib, EntryPoint = "objc_msgSend")]
    private static extern IntPtr objc_msgSend(IntPtr receiver, IntPtr selector, IntPtr argument);

    [DllImport(ObjCLib, EntryPoint = "objc_msgSend")]
    private static extern IntPtr objc_msgSend(IntPtr receiver, IntPtr selector, IntPtr argument1, IntPtr argument2);
}
