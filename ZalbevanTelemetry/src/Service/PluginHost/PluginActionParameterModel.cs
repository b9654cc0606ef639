/*
 * Model for a plugin action parameter; both constructors only forward to PluginActionBaseModel of
 * PluginActionParameter.
 */
namespace Zalbevan.Service.PluginHost
{
    public class PluginActionParameterModel : PluginActionBaseModel<PluginActionParameter>
    {
        public PluginActionParameterModel() : base() { }

        public PluginActionParameterModel(PluginActionParameter pluginActionParameter) : base(pluginActionParameter) { }
    }
}
