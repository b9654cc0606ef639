namespace Zalbevan.EvleRa
{
    /// <summary>
    /// The kinds of library package, named as the metadata's "type" field writes them.
    /// </summary>
    public enum LibraryPackageType
    {
        unknown = 0,
        plugin,
    }
}
