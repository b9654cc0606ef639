namespace Zalbevan
{
    using System;

    /// <summary>
    /// The state check that PluginMultistateDynamicCommand runs before it reads or changes the
    /// current state of an action parameter.
    /// </summary>
    public abstract partial class PluginMultistateDynamicCommand
    {
        /// <summary>
        /// Set once the missing states have been reported, so the warning is logged only once.
        /// </summary>
        private Boolean _missingStatesReported;

        /// <summary>
        /// A command without states has no current state; this is logged once as a warning (the
        /// state calls then report failure). Nothing is thrown.
        /// </summary>
        private void CheckStates(String actionParameter)
        {
            if (this.HasStates() || this._missingStatesReported)
            {
                return;
            }

            this._missingStatesReported = true;
            Tracer.Warning($"Multistate command '{this.Name}' has no states (action parameter '{actionParameter}'); add them with AddState");
        }
    }
}
