namespace Zalbevan
{
    using System;

    /// <summary>
    /// Base class of the pages a plugin defines in code: a page groups commands that the host
    /// shows together. The plugin creates each public subclass with its parameterless
    /// constructor, calls Init and Load, and registers CommandName as a command whose parameter
    /// selects a command of the page. The page is named after its full type name, which is how
    /// Plugin.GetDynamicPage finds it; as a PluginActionParameter it can also be offered as the
    /// parameter of another action.
    /// </summary>
    public abstract class PluginDynamicPageBase : PluginActionParameter
    {
        /// <summary>
        /// Name prefix of the command action of every page.
        /// </summary>
        public const String CommandNamePrefix = "DynamicPageCommand#";

        /// <summary>
        /// Names the page after its runtime type: a page Demo.MyPage gets Name "Demo.MyPage" and
        /// CommandName "DynamicPageCommand#Demo.MyPage". A subclass constructor may set its own
        /// display name, description and group afterwards.
        /// </summary>
        protected PluginDynamicPageBase()
            : base(true, null, null, "", "")
        {
            var fullTypeName = this.GetType().FullName;
            this.Name = fullTypeName;
            this.DisplayName = this.GetType().Name.MakeDisplayName();
            this.CommandName = CommandNamePrefix + fullTypeName;
        }

        /// <summary>
        /// The command action name under which the plugin registers the page's commands.
        /// </summary>
        public String CommandName { get; protected set; }

        /// <summary>
        /// A hidden page (see SetHidden) is not listed by PluginDynamicPages.GetVisiblePages.
        /// </summary>
        public Boolean IsVisible => !this.IsHidden;

        /// <summary>
        /// Set by Init, null before.
        /// </summary>
        protected Plugin Plugin { get; private set; }

        protected INativeApi NativeApi { get; private set; }

        internal void Init(Plugin plugin, INativeApi nativeApi)
        {
            this.Plugin = plugin ?? throw new ArgumentNullException(nameof(plugin));
            this.NativeApi = nativeApi;
        }

        /// <summary>
        /// Called after Init; the page is registered only when this returns true.
        /// </summary>
        public virtual Boolean Load() => false;

        /// <summary>
        /// Called when the plugin unloads its pages; the result is not checked.
        /// </summary>
        public virtual Boolean Unload() => false;

        /// <summary>
        /// True when actionName is this page's command; the command is then run with the
        /// parameter, and a failure or timeout of the plugin's code is only logged.
        /// </summary>
        public Boolean TryRunCommand(String actionName, String actionParameter)
        {
            if (!this.CommandName.EqualsNoCase(actionName))
            {
                return false;
            }

            this.TryCall(() => this.RunCommand(actionParameter), nameof(this.RunCommand));
            return true;
        }

        protected virtual void RunCommand(String actionParameter) { }

        public Boolean TryGetCommandDisplayName(String actionName, String actionParameter, PluginImageSize imageSize, out String displayName)
        {
            displayName = null;
            return this.CommandName.EqualsNoCase(actionName)
                   && this.TryCall(() => this.GetCommandDisplayName(actionParameter, imageSize), nameof(this.GetCommandDisplayName), out displayName)
                   && displayName != null;
        }

        /// <summary>
        /// By default the command's parameter itself is its label.
        /// </summary>
        protected virtual String GetCommandDisplayName(String actionParameter, PluginImageSize imageSize) => actionParameter;

        public Boolean TryGetCommandImage(String actionName, String actionParameter, PluginImageSize imageSize, out BitmapImage image)
        {
            image = null;
            return this.CommandName.EqualsNoCase(actionName)
                   && this.TryCall(() => this.GetCommandImage(actionParameter, imageSize), nameof(this.GetCommandImage), out image)
                   && image != null;
        }

        protected virtual BitmapImage GetCommandImage(String actionParameter, PluginImageSize imageSize) => null;

        public Boolean TryGetCommandLibraryImage(String actionName, String actionParameter, out String imageFileName, out String imageLibraryName)
        {
            var image = default(LibraryImage);
            var success = this.CommandName.EqualsNoCase(actionName)
                          && this.TryCall(() => this.GetCommandLibraryImage(actionParameter), nameof(this.GetCommandLibraryImage), out image)
                          && image != null;
            imageFileName = success ? image.ImageName : null;
            imageLibraryName = success ? image.LibraryName : null;
            return success;
        }

        protected virtual LibraryImage GetCommandLibraryImage(String actionParameter) => null;

        /// <summary>
        /// Runs plugin code under PluginAction.DefaultTimeout; a failure or timeout is logged
        /// with the page type and method name and gives false.
        /// </summary>
        protected Boolean TryCall(Action action, String methodName)
        {
            if (Helpers.TryExecuteAction(action, PluginAction.DefaultTimeout))
            {
                return true;
            }

            Tracer.Error(this.GetType().FullName + "." + methodName + " failed or timed out");
            return false;
        }

        protected Boolean TryCall<T>(Func<T> func, String methodName, out T result)
        {
            if (Helpers.TryExecuteFunc(func, PluginAction.DefaultTimeout, out result))
            {
                return true;
            }

            Tracer.Error(this.GetType().FullName + "." + methodName + " failed or timed out");
            return false;
        }
    }
}
