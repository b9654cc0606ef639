namespace Zalbevan
{
    /// <summary>
    /// Root container that the streaming JSON writer opens and closes.
    /// </summary>
    public enum JsonGeneratorRootType
    {
        None = 0,
        Object,
        Array,
    }
}
