namespace Zalbevan
{
    using System;

    /// <summary>
    /// The operating system Helpers.GetOperatingSystem reports, and the OS filter of actions and parameters
    /// (flags: (SupportedOs & os) == os).
    /// </summary>
    [Flags]
    public enum ZalbevanOperatingSystem
    {
        None = 0,
        Windows = 1,
        Macintosh = 2,
        Mac = Macintosh,
        MacOS = Macintosh,
        Linux = 4,
        All = Windows | Macintosh | Linux,
        Any = All,
        Both = Windows | Macintosh,
    }
}
