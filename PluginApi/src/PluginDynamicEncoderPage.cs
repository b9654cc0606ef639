namespace Zalbevan
{
    using System;

    /// <summary>
    /// A page of dials: besides its commands (dial presses) it has an adjustment action,
    /// registered under AdjustmentName, whose parameter selects a dial of the page. The plugin
    /// keeps its encoder pages in Plugin.DynamicEncoderPages.
    /// </summary>
    public abstract class PluginDynamicEncoderPage : PluginDynamicPageBase
    {
        /// <summary>
        /// Name prefix of the adjustment action of every encoder page.
        /// </summary>
        public const String AdjustmentNamePrefix = "DynamicPageAdjustment#";

        /// <summary>
        /// A page Demo.MyDials gets AdjustmentName "DynamicPageAdjustment#Demo.MyDials".
        /// </summary>
        protected PluginDynamicEncoderPage()
        {
            this.AdjustmentName = AdjustmentNamePrefix + this.GetType().FullName;
        }

        /// <summary>
        /// The adjustment action name under which the plugin registers the page's dials.
        /// </summary>
        public String AdjustmentName { get; protected set; }

        /// <summary>
        /// True when actionName is this page's adjustment; the ticks are then applied, and a
        /// failure or timeout of the plugin's code is only logged.
        /// </summary>
        public Boolean TryApplyAdjustment(String actionName, String actionParameter, Int32 diff)
        {
            if (!this.AdjustmentName.EqualsNoCase(actionName))
            {
                return false;
            }

            this.TryCall(() => this.ApplyAdjustment(actionParameter, diff), nameof(this.ApplyAdjustment));
            return true;
        }

        /// <summary>
        /// Applies diff dial ticks (negative turns left) to the dial named by the parameter.
        /// </summary>
        protected virtual void ApplyAdjustment(String actionParameter, Int32 diff) { }

        public Boolean TryGetAdjustmentDisplayName(String actionName, String actionParameter, PluginImageSize imageSize, out String displayName)
        {
            displayName = null;
            return this.AdjustmentName.EqualsNoCase(actionName)
                   && this.TryCall(() => this.GetAdjustmentDisplayName(actionParameter, imageSize), nameof(this.GetAdjustmentDisplayName), out displayName)
                   && displayName != null;
        }

        /// <summary>
        /// By default the dial's parameter itself is its label.
        /// </summary>
        protected virtual String GetAdjustmentDisplayName(String actionParameter, PluginImageSize imageSize) => actionParameter;

        public Boolean TryGetAdjustmentImage(String actionName, String actionParameter, PluginImageSize imageSize, out BitmapImage image)
        {
            image = null;
            return this.AdjustmentName.EqualsNoCase(actionName)
                   && this.TryCall(() => this.GetAdjustmentImage(actionParameter, imageSize), nameof(this.GetAdjustmentImage), out image)
                   && image != null;
        }

        protected virtual BitmapImage GetAdjustmentImage(String actionParameter, PluginImageSize imageSize) => null;

        public Boolean TryGetAdjustmentLibraryImage(String actionName, String actionParameter, out String imageFileName, out String imageLibraryName)
        {
            var image = default(LibraryImage);
            var success = this.AdjustmentName.EqualsNoCase(actionName)
                          && this.TryCall(() => this.GetAdjustmentLibraryImage(actionParameter), nameof(this.GetAdjustmentLibraryImage), out image)
                          && image != null;
            imageFileName = success ? image.ImageName : null;
            imageLibraryName = success ? image.LibraryName : null;
            return success;
        }

        protected virtual LibraryImage GetAdjustmentLibraryImage(String actionParameter) => null;

        /// <summary>
        /// The value of a dial: GetAdjustmentValueData when it gives one, otherwise the text from
        /// GetAdjustmentValue. False for another action or when the page shows no value.
        /// </summary>
        public Boolean TryGetAdjustmentValueProxy(String actionName, String actionParameter, out PluginAdjustmentValue adjustmentValue)
        {
            adjustmentValue = null;
            if (!this.AdjustmentName.EqualsNoCase(actionName))
            {
                return false;
            }

            if (this.TryCall(() => this.GetAdjustmentValueData(actionParameter), nameof(this.GetAdjustmentValueData), out adjustmentValue) && adjustmentValue != null)
            {
                return true;
            }

            if (this.TryCall(() => this.GetAdjustmentValue(actionParameter), nameof(this.GetAdjustmentValue), out var valueString) && valueString != null)
            {
                adjustmentValue = new PluginAdjustmentValue(valueString);
                return true;
            }

            adjustmentValue = null;
            return false;
        }

        /// <summary>
        /// The value text shown with the dial; null when it shows none.
        /// </summary>
        protected virtual String GetAdjustmentValue(String actionParameter) => null;

        /// <summary>
        /// The value of the dial with its range; null to use GetAdjustmentValue instead.
        /// </summary>
        protected virtual PluginAdjustmentValue GetAdjustmentValueData(String actionParameter) => null;
    }
}
