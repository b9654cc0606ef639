/*
 * A workspace layout item that holds three ordered lists of page names (touch, encoder and wheel),
 * an optional activation action with its parameter, and two flags. Init, Clear and Update change
 * this state in place. SaveContent then writes it as XML attributes on the element the base item
 * opens, so each page list becomes a single delimited attribute value.
 */
namespace Zalbevan
{
    using System.Collections.Generic;
    using System.Xml;

    public class PluginLayout2Workspace : PluginLayout2Item
    {
        /// <summary>
        /// The list properties return these same list objects, so whatever a caller adds to or
        /// removes from them is what SaveContent later writes.
        /// </summary>
        private readonly List<String> _touchPages = new List<String>();

        private readonly List<String> _encoderPages = new List<String>();

        private readonly List<String> _wheelPages = new List<String>();

        private String _activateAction;

        private String _activateActionParameter;

        private Boolean _isCustomizable;

        private Boolean _isPermanent;

        //---------------------------------------------------------------------------------------------------------

        public List<String> TouchPages => this._touchPages;

        public List<String> EncoderPages => this._encoderPages;

        public List<String> WheelPages => this._wheelPages;

        public String ActivateAction { get => this._activateAction; private set => this._activateAction = value; }

        public String ActivateActionParameter { get => this._activateActionParameter; private set => this._activateActionParameter = value; }

        public Boolean IsCustomizable { get => this._isCustomizable; private set => this._isCustomizable = value; }

        public Boolean IsPermanent { get => this._isPermanent; private set => this._isPermanent = value; }

        //---------------------------------------------------------------------------------------------------------

        public PluginLayout2Workspace()
            : base(SharedLayout2Xml.TagFnWorkspace0)
        { }

        /// <summary>
        /// The named form uses the plain workspace tag, while the parameterless form uses the
        /// function workspace tag and sets no name or display name.
        /// </summary>
        public PluginLayout2Workspace(String name, String displayName)
            : base(SharedLayout2Xml.TagWorkspace, name, displayName)
        { }

        //---------------------------------------------------------------------------------------------------------

        public void Init(
            IEnumerable<String> touchPages,
            IEnumerable<String> encoderPages,
            IEnumerable<String> wheelPages,
            String activateAction,
            String activateActionParameter,
            Boolean isCustomizable,
            Boolean isPermanent)
        {
            // A null sequence keeps the current list rather than emptying it. To empty a list,
            // pass an empty sequence.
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

            // Unlike the lists, the action values and flags are always overwritten, so a null
            // argument here clears the stored value.
            this.ActivateAction = activateAction;
            this.ActivateActionParameter = activateActionParameter;
            this.IsCustomizable = isCustomizable;
            this.IsPermanent = isPermanent;
        }

        public void Clear()
        {
            this.TouchPages.Clear();
            this.EncoderPages.Clear();
            this.WheelPages.Clear();

            // IsCustomizable and IsPermanent keep their values through Clear.
            this.ActivateAction = null;
            this.ActivateActionParameter = null;
        }

        /// <summary>
        /// Copies only the display name and the three page lists. The activation action, its
        /// parameter and both flags stay as they were on this instance.
        /// </summary>
        public void Update(PluginLayout2Workspace that)
        {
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
            // An empty list still writes the attribute, with an empty value. With pages A and B,
            // the value is A, then the delimiter, then B.
            xmlWriter.WriteAttributeString(SharedLayout2Xml.KeyTouchPage, String.Join(SharedLayout2Xml.Delimiter.ToString(), this.TouchPages));

            xmlWriter.WriteAttributeString(SharedLayout2Xml.KeyEncoderPage, String.Join(SharedLayout2Xml.Delimiter.ToString(), this.EncoderPages));

            xmlWriter.WriteAttributeString(SharedLayout2Xml.KeyWheelPage, String.Join(SharedLayout2Xml.Delimiter.ToString(), this.WheelPages));

            XmlExtensions.WriteAttributeStringIfNotEmpty(xmlWriter, SharedLayout2Xml.KeyActivateAction, this.ActivateAction);

            XmlExtensions.WriteAttributeStringIfNotEmpty(xmlWriter, SharedLayout2Xml.KeyActivateArg, this.ActivateActionParameter);

            // Each flag is written only when it differs from its implied default: not
            // customizable, or permanent.
            if (!this.IsCustomizable)
            {
                xmlWriter.WriteAttributeString(SharedLayout2Xml.KeyCustomizable, SharedLayout2Xml.ValueFalse);
            }
            if (this.IsPermanent)
            {
                xmlWriter.WriteAttributeString(SharedLayout2Xml.KeyPermanent, SharedLayout2Xml.ValueTrue);
            }
        }
    }
}
