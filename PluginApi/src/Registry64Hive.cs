namespace Zalbevan
{
    using System;

    /// <summary>
    /// Registry root for Registry64; each value is the predefined Windows root key handle that is passed
    /// as the root HKEY, and 0 means no handle.
    /// </summary>
    public enum Registry64Hive
    {
        None = 0,
        ClassesRoot = unchecked((Int32)0x80000000),
        CurrentUser = unchecked((Int32)0x80000001),
        LocalMachine = unchecked((Int32)0x80000002),
        Users = unchecked((Int32)0x80000003),
        CurrentConfig = unchecked((Int32)0x80000005),
    }
}
