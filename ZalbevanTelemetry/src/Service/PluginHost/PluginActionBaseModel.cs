namespace Zalbevan.Service.PluginHost
{
    /// <summary>
    /// The model of a plugin action item (such as a PluginActionParameter): its name, display name
    /// and description.
    /// </summary>
    public class PluginActionBaseModel<T> : BaseModel
        where T : PluginActionBase<T>
    {
        public PluginActionBaseModel() : base()
        {
        }

        /// <summary>
        /// A null source throws before the base constructor runs.
        /// </summary>
        public PluginActionBaseModel(T pluginAction) : base(pluginAction.Name, pluginAction.DisplayName, pluginAction.Description)
        {
        }
    }
}
