namespace Zalbevan.EvleRa
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Runtime.Loader;

    /// <summary>
    /// Load context for one plugin assembly: resolves its dependencies from the plugin's folder first, then
    /// from this tool's folder, whose assemblies (PluginApi among them) are shared with the tool.
    /// </summary>
    public class PluginAssemblyLoadContext : AssemblyLoadContext
    {
        private readonly String _pluginDirectoryPath;

        public PluginAssemblyLoadContext(String pluginFilePath)
            : base(Path.GetFileName(pluginFilePath))
        {
            this._pluginDirectoryPath = Path.GetDirectoryName(pluginFilePath);
        }

        /// <summary>
        /// Null leaves the assembly to the default context, which fails if it can't find it either.
        /// </summary>
        protected override Assembly Load(AssemblyName assemblyName)
        {
            var pluginDirectoryFilePath = Path.Combine(this._pluginDirectoryPath, assemblyName.Name + ".dll");
            if (File.Exists(pluginDirectoryFilePath))
            {
                return this.LoadFromAssemblyPath(pluginDirectoryFilePath);
            }

            var toolDirectoryFilePath = Path.Combine(AppContext.BaseDirectory, assemblyName.Name + ".dll");
            if (File.Exists(toolDirectoryFilePath))
            {
                return AssemblyLoadContext.Default.LoadFromAssemblyPath(toolDirectoryFilePath);
            }

            return null;
        }
    }
}
