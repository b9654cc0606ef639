// Part of the stand-in for the host software (see Program.cs): the plugin-host service's action models for its user interface.
namespace Zalbevan.Host
{
    using System;
    using System.Linq;

    using Zalbevan.Service.PluginHost;

    /// <summary>
    /// The plugin-host service's view of a plugin's actions: each action with its parameters and
    /// states as the PluginActionParameterModel / PluginActionStateModel data models the service
    /// sends to its user interface, printed as JSON.
    /// </summary>
    public static class ActionModelCommands
    {
        public static void Register(HostCommands commands, PluginHost host)
            => commands.Add("actionsjson", "actionsjson <plugin>                  (actions with their parameter and state models, as JSON)",
                a => Console.WriteLine(GetActionsJson(host.GetPlugin(HostCommands.Arg(a, 0)).Plugin)));

        public static String GetActionsJson(Plugin plugin)
            => JsonHelpers.SerializeAnyObject(plugin.GetActions().OrderBy(a => a.Name).Select(action => new
            {
                Action = new PluginActionBaseModel<PluginAction>(action),
                Parameters = plugin.GetActionParameters(action.Name)?.Select(p => new PluginActionParameterModel(p)).ToArray(),
                States = action.GetStates()?.Select(s => new PluginActionStateModel(s)).ToArray(),
            }).ToArray());
    }
}
