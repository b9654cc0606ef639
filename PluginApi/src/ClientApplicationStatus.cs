namespace Zalbevan
{
    /// <summary>
    /// Result of ClientApplication.GetApplicationStatus.
    /// </summary>
    public enum ClientApplicationStatus
    {
        Unknown = 0,
        NotInstalled,
        Installed,
    }
}
