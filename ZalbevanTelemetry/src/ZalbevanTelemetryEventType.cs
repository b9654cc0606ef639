/*
 * Lists the kinds of telemetry events the application can report, covering lifecycle, device
 * connection, errors, usage, plugins, configuration and firmware updates.
 */
namespace Zalbevan
{
    /// <summary>
    /// Main application even types
    /// </summary>
    public enum ZalbevanTelemetryEventType
    {
        /// <summary>
        /// None is zero, the default for an unset value; later members count up from one, so
        /// inserting one mid-list renumbers those after it.
        /// </summary>
        None = 0,
        ZalbevanStarted,
        ZalbevanStopped,
        UnhandledException,
        DeviceDiscovered,
        DeviceConnected,
        DeviceDisconnected,
        DeviceNotConnected,
        DailyUsage,
        UnhandledThreadException,
        PluginNotLoaded,
        ConfigUiError,
        FirmwareUpdate,
    }
}
