/*
 * Declares a hyperlink control whose target URL is set through the chainable SetUrl.
 */
namespace Zalbevan
{
    using System;

    public class ActionEditorHyperlink : ActionEditorControl<ActionEditorHyperlink>
    {
        /// <summary>
        /// Starts as an empty string, so Url reads as "" rather than null until SetUrl assigns
        /// something else.
        /// </summary>
        private String _url = "";
        public String Url { get => this._url; private set => this._url = value; }

        public ActionEditorHyperlink(String name, String labelText, String description = null) : base(ActionEditorControlType.Hyperlink, name, labelText, description)
        {
        }

        public ActionEditorHyperlink SetUrl(String url)
        {
            this.Url = url;
            return this;
        }
    }
}
