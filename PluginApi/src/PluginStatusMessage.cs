/*
 * Describes a plugin's status for display, with a message, a support link and an extra link. The
 * constructors that take arguments record whether the status is Normal; when it is, they set the
 * link values passed in to null, and other statuses keep those links as given.
 */
namespace Zalbevan
{
    using System;

    public class PluginStatusMessage
    {
        /// <summary>
        /// Set only by the constructors that take arguments, while the parameterless one leaves it
        /// false; it is assigned before any link because FixString reads it.
        /// </summary>
        private readonly Boolean SupportMultipleLanguages;

        public String PluginName { get; set; }
        public PluginStatus Status { get; set; } = PluginStatus.Normal;
        public String Message { get; set; }
        public String SupportUrl { get; set; }
        public String SupportUrlTitle { get; set; }
        public String ExtraUrl { get; set; }
        public String ExtraUrlTitle { get; set; }

        public PluginStatusMessage() { }

        public PluginStatusMessage(String pluginName, PluginStatus status, String message, String supportUrl, String supportUrlTitle)
        {
            this.PluginName = pluginName;
            this.Status = status;
            this.Message = message;
            this.SupportMultipleLanguages = this.Status == PluginStatus.Normal;
            this.SupportUrl = this.FixString(supportUrl);
            this.SupportUrlTitle = this.FixString(supportUrlTitle);
        }

        public PluginStatusMessage(String pluginName, PluginStatus status, String message, String supportUrl, String supportUrlTitle, String extraUrl, String extraUrlTitle)
            : this(pluginName, status, message, supportUrl, supportUrlTitle)
        {
            this.ExtraUrl = this.FixString(extraUrl);
            this.ExtraUrlTitle = this.FixString(extraUrlTitle);
        }

        private String FixString(String str) => this.SupportMultipleLanguages ? null : str;
    }
}
