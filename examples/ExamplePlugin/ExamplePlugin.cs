namespace Zalbevan.Example
{
    using System;
    using System.Linq;

    /// <summary>
    /// The example plugin: its actions are the classes beside it, found when the plugin loads,
    /// those its PluginConfiguration.xml declares, and "Say", a static action that the plugin class
    /// runs itself, whose parameters show the OS and device filters.
    /// </summary>
    public class ExamplePlugin : Plugin
    {
        public const String SayActionName = "Say";

        // Preferences are added before the plugin loads; the collection is closed from then on.
        public ExamplePlugin() => this.PluginPreferences.Add(new ExampleAccount());

        public override Boolean HasNoApplication => true;

        public override Boolean UsesApplicationApiOnly => true;

        public override void Load()
        {
            this.AddAction(new PluginAction(true, SayActionName, "Say", "Shows its parameter as the plugin status", "Example", true, false), false);
            this.OnPluginStatusChanged(Zalbevan.PluginStatus.Normal, "Example plugin is ready");
        }

        public override void Unload()
        {
        }

        public override PluginActionParameter[] GetActionParameterValues(String actionName)
            => actionName.EqualsNoCase(SayActionName)
                ? new[]
                {
                    new PluginActionParameter("hello", "Hello", "Say"),
                    new PluginActionParameter("windows", "Hello Windows", "Say", "", ZalbevanOperatingSystem.Windows),
                    new PluginActionParameter("mac", "Hello Mac", "Say", "", ZalbevanOperatingSystem.Mac),
                    new PluginActionParameter("keypad", "Hello keypad", "", "Say", "", false, DeviceType.MXKeypad, ZalbevanOperatingSystem.All),
                }
                : GetPageParameters(actionName);

        /// <summary>
        /// The commands of a page, and the dials of an encoder page, are picked by parameter: these
        /// are the ones each page has.
        /// </summary>
        private static PluginActionParameter[] GetPageParameters(String actionName)
        {
            var values = actionName.EqualsNoCase(PluginDynamicPageBase.CommandNamePrefix + typeof(ToolsFolder).FullName) ? ToolsFolder.Tools
                : actionName.EqualsNoCase(PluginDynamicPageBase.CommandNamePrefix + typeof(LightsPage).FullName) ? LightsPage.Lights
                : actionName.EqualsNoCase(PluginDynamicPageBase.CommandNamePrefix + typeof(MixerPage).FullName) || actionName.EqualsNoCase(PluginDynamicEncoderPage.AdjustmentNamePrefix + typeof(MixerPage).FullName) ? MixerPage.Channels
                : null;
            return values?.Select(value => new PluginActionParameter(value, value, "")).ToArray();
        }

        /// <summary>
        /// Gets the commands that no dynamic action or folder took: "Say", "Wave" (declared in
        /// PluginConfiguration.xml), and names the plugin doesn't have (an assignment left from an
        /// older version), which it reports.
        /// </summary>
        public override void RunCommand(String commandName, String parameter)
        {
            if (commandName.EqualsNoCase(SayActionName))
            {
                this.OnPluginStatusChanged(Zalbevan.PluginStatus.Normal, this.GetActionParameter(commandName, parameter)?.DisplayName ?? parameter);
            }
            else if (commandName == "Wave")
            {
                this.OnPluginStatusChanged(Zalbevan.PluginStatus.Normal, "Waved");
            }
            else
            {
                this.OnPluginStatusChanged(Zalbevan.PluginStatus.Warning, $"No action '{commandName}'");
            }
        }

        /// <summary>
        /// Gets the encoder turns that no dynamic adjustment took: the plugin has no static
        /// adjustment, so it reports the name.
        /// </summary>
        public override void ApplyAdjustment(String adjustmentName, String parameter, Int32 diff)
            => this.OnPluginStatusChanged(Zalbevan.PluginStatus.Warning, $"No action '{adjustmentName}'");
    }
}
