namespace Zalbevan.Example
{
    using System;

    /// <summary>
    /// A command folder: one "Command Folder" button opens it, and its commands are picked by
    /// parameter.
    /// </summary>
    public class ToolsFolder : PluginCommandFolder
    {
        public static readonly String[] Tools = { "hammer", "saw" };

        public ToolsFolder()
        {
            this.DisplayName = "Tools";
        }

        public override Boolean Load() => true;

        public override Boolean Unload() => true;

        protected override void RunCommand(String actionParameter)
            => this.Plugin.OnPluginStatusChanged(PluginStatus.Normal, $"Tool '{actionParameter}' ran");

        protected override String GetCommandDisplayName(String actionParameter, PluginImageSize imageSize) => $"Tool {actionParameter}";
    }
}
