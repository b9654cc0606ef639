namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Xml;

    /// <summary>
    /// Display the action and customization information of each workspace.
    /// </summary>
    public class PluginLayout2Workspace : PluginLayout2Item
    {
        private readonly List<String> _touchPages = new List<String>();
        private readonly List<String> _encoderPages = new List<String>();
        private readonly List<String> _wheelPages = new List<String>();
        private String _activateAction;
        private String _activateActionParameter;
        private Boolean _isCustomizable;
        private Boolean _isPermanent;

        /// <summary>
        /// Gets the names of the touch screen layouts of the workspace.
        /// </summary>
        public List<String> TouchPages => this._touchPages;

        /// <summary>
        /// Gets the names of the encoder layouts of the workspace.
        /// </summary>
        public List<String> EncoderPages => this._encoderPages;

        /// <summary>
        /// Gets the names of the wheel layouts of the workspace.
        /// </summary>
        public List<String> WheelPages => this._wheelPages;

        /// <summary>
        /// Gets or sets the name of the activation action.
        /// </summary>
        public String ActivateAction
        {
            get => this._activateAction;
            private set => this._activateAction = value;
        }

        /// <summary>
        /// Gets or sets the parameter for the activation action.
        /// </summary>
        public String ActivateActionParameter
        {
            get => this._activateActionParameter;
            private set => this._activateActionParameter = value;
        }

        /// <summary>
        /// Gets or sets whether the workspace is customizable.
        /// </summary>
        public Boolean IsCustomizable
        {
            get => this._isCustomizable;
            private set => this._isCustomizable = value;
        }

        /// <summary>
        /// Gets or sets whether the workspace is permanent.
        /// </summary>
        public Boolean IsPermanent
        {
            get => this._isPermanent;
            private set => this._isPermanent = value;
        }

        /// <summary>
        /// Creates a <see cref="PluginLayout2Workspace"/> instance.
        /// </summary>
        public PluginLayout2Workspace()
            : base("workspace")
        {
        }

        /// <summary>
        /// Creates a <see cref="PluginLayout2Workspace"/> instance.
        /// </summary>
        public PluginLayout2Workspace(String name, String displayName)
            : base("Workspace", name, displayName)
        {
        }

        /// <summary>
        /// Initialize the layout.
        /// </summary>
        public void Init(IEnumerable<String> touchPages, IEnumerable<String> encoderPages, IEnumerable<String> wheelPages, String activateAction, String activateActionParameter, Boolean isCustomizable, Boolean isPermanent)
        {
            // A null argument leaves that page list as it was, while an empty sequence clears it.
            // The two flags and both activation strings are always overwritten, so a null action
            // clears the stored one.
            if (touchPages != null)
            {
                this.TouchPages.Clear();
                this.TouchPages.AddRange(touchPages);
            }
            if (encoderPages != null)
            {
                this.EncoderPages.Clear();
                this.EncoderPages.AddRange(encoderPages);
            }
            if (wheelPages != null)
            {
                this.WheelPages.Clear();
                this.WheelPages.AddRange(wheelPages);
            }

            this.ActivateAction = activateAction;
            this.ActivateActionParameter = activateActionParameter;
            this.IsCustomizable = isCustomizable;
            this.IsPermanent = isPermanent;
        }

        /// <summary>
        /// Clear all the layout.
        /// </summary>
        public void Clear()
        {
            // Only the page lists and the activation action are reset; IsCustomizable and
            // IsPermanent keep their values.
            this.TouchPages.Clear();
            this.EncoderPages.Clear();
            this.WheelPages.Clear();
            this.ActivateAction = null;
            this.ActivateActionParameter = null;
        }

        /// <summary>
        /// Update the layout.
        /// </summary>
        public void Update(PluginLayout2Workspace that)
        {
            // Copies only the display name and the three page lists. The activation action, its
            // parameter and both flags stay as they were on this instance.
            this.DisplayName = that.DisplayName;

            this.TouchPages.Clear();
            this.TouchPages.AddRange(that.TouchPages);

            this.EncoderPages.Clear();
            this.EncoderPages.AddRange(that.EncoderPages);

            this.WheelPages.Clear();
            this.WheelPages.AddRange(that.WheelPages);
        }

        protected override void SaveContent(XmlWriter xmlWriter)
        {
            // The page lists are always written, even when empty, as names joined with ";". For
            // example, touch pages ["Main", "Mixer"] give touchPages="Main;Mixer", and an empty
            // list gives touchPages="".
            xmlWriter.WriteAttributeString("touchPages", String.Join(";", this.TouchPages));
            xmlWriter.WriteAttributeString("encoderPages", String.Join(";", this.EncoderPages));
            xmlWriter.WriteAttributeString("wheelPages", String.Join(";", this.WheelPages));
            // A null or empty activation action or parameter leaves its attribute out.
            xmlWriter.WriteAttributeStringIfNotEmpty("activateAction", this.ActivateAction);
            xmlWriter.WriteAttributeStringIfNotEmpty("activateParameter", this.ActivateActionParameter);
            // The attribute is written only when the workspace is not customizable. A missing
            // attribute therefore stands for the customizable case.
            if (!this.IsCustomizable)
            {
                xmlWriter.WriteAttributeString("autoTriggerEnabled", "false");
            } 
            // Like autoTriggerEnabled, this attribute is written only for the non-default value,
            // so a missing isPermanent stands for false.
            if (this.IsPermanent)
            {
                xmlWriter.WriteAttributeString("isPermanent", "true");
            }
        }
    }
}
