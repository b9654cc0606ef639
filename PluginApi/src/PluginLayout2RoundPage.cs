/*
 * Two page types that differ only in the tag and hash they pass to PluginLayout2FnPage, each tied
 * to the plugin configuration given at construction.
 */
namespace Zalbevan
{
    public class PluginLayout2RoundPage : PluginLayout2FnPage
    {
        public PluginLayout2RoundPage(PluginConfiguration2 pluginCollection)
            : base(PluginLayout2.Fn02, PluginApiCurrentVersion.Hash, pluginCollection)
        { }
    }

    public class PluginLayout2SquarePage : PluginLayout2FnPage
    {
        public PluginLayout2SquarePage(PluginConfiguration2 pluginCollection)
            : base(SharedLayout2Xml.TagFnSquare0, PluginApiLayoutHash.Hash, pluginCollection)
        { }
    }
}
