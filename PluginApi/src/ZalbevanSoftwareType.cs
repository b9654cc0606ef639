namespace Zalbevan
{
    /// <summary>
    /// Build flavour; drives Helpers.IsBetaVersion and IsInternalVersion.
    /// </summary>
    public enum ZalbevanSoftwareType
    {
        None = 0,
        Beta,
        Internal,
    }
}
