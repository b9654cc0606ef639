/*
 * Model for one state of a multistate dynamic command, copying its Name, DisplayName and
 * Description into BaseModel.
 */
namespace Zalbevan.Service.PluginHost
{
    public class PluginActionStateModel : BaseModel
    {
        public PluginActionStateModel() : base() { }

        public PluginActionStateModel(PluginMultistateDynamicCommandState pluginActionState) : base(pluginActionState.Name, pluginActionState.DisplayName, pluginActionState.Description)
        {
        }
    }
}
