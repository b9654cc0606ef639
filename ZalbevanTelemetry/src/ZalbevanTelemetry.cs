/*
 * Process-wide telemetry front end over an Application Insights TelemetryClient. The single
 * instance is built lazily on first access. Initialization fills session, device and global
 * context properties, installs ZalbevanTelemetryProcessor in the sink's processor chain, and reads
 * the enable and consent flags from ZalbevanSettings. The public Track and Flush methods check
 * IsEnabled, catch and trace every exception, and pass work to the client: events through a
 * delegate given to Helpers.StartNewTask, exceptions on the calling thread. LogTelemetryItem
 * writes items as JSON files when a marker file turns on local logging, and
 * CanSendDailyUsageReport hands out each event id once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.Extensibility.Implementation;

namespace Zalbevan
{
    public class ZalbevanTelemetry
    {
        /// <summary>
        /// Null if initialization failed before the client was created, which is why later uses go
        /// through ?. or a null check.
        /// </summary>
        private TelemetryClient _telemetryClient;
        /// <summary>
        /// Set only when the enabletelelogs marker file exists; while it is null or empty,
        /// LogTelemetryItem writes nothing.
        /// </summary>
        private string _logDirectoryPath;

        /// <summary>
        /// Lazy&lt;T&gt; defaults to thread-safe execution-and-publication mode, so the constructor
        /// runs once, on the first read of Instance, even under concurrent access.
        /// </summary>
        private static readonly Lazy<ZalbevanTelemetry> _lazy = new Lazy<ZalbevanTelemetry>(() => new ZalbevanTelemetry());

        public static ZalbevanTelemetry Instance => _lazy.Value;
        
        /// <summary>
        /// Stays false if InitializeTelemetry throws before it is assigned, so a failed start
        /// leaves telemetry off.
        /// </summary>
        public bool IsEnabled { get; private set; }
        
        public bool PersonalDataConsent { get; private set; }

        /// <summary>
        /// Event ids already granted by CanSendDailyUsageReport; only the keys are read. It lives
        /// in memory, so each new process starts empty.
        /// </summary>
        private readonly ConcurrentDictionary<string, byte> _dailyUsageEvents = new ConcurrentDictionary<string, byte>(StringExtensions.StringComparerNoCase);

        private ZalbevanTelemetry()
        {
            try
            {
                // Any failure in setup is traced and swallowed so it does not reach callers of
                // Instance; fields set before the failure keep their values.
                this.InitializeTelemetry();
            }
            catch (Exception exception)
            {
                Tracer.Error(exception, "Cannot initialize telemetry");
            }
        }

        private void InitializeTelemetry()
        {
            Tracer.Trace("Initializing telemetry");

            // The marker file LocalApplicationData\Zalbevan\enabletelelogs turns on per-item JSON
            // logs under the tracer's log directory.
            if (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zalbevan", "enabletelelogs")))
            {
                this._logDirectoryPath = Path.Combine(Tracer.GetLogFileDirectory(), "telemetry");
                // The folder is deleted at each startup, so its files only cover the current run.
                IoHelpers.DeleteDirectory(this._logDirectoryPath);
                Tracer.Trace("Telemetry logging enabled");
            }

            var telemetryConfiguration = TelemetryConfiguration.CreateDefault();
            // The endpoint is the SDK's connection-string setting, read by CreateDefault from the
            // APPLICATIONINSIGHTS_CONNECTION_STRING environment variable
            // ("InstrumentationKey=…;IngestionEndpoint=http://127.0.0.1:PORT/"). Without it nothing
            // is sent, so the SDK's built-in address is never called.
            if (string.IsNullOrEmpty(telemetryConfiguration.ConnectionString))
            {
                Tracer.Warning("Telemetry has no connection string, so nothing is sent");
                telemetryConfiguration.DisableTelemetry = true;
            }
            var telemetryProcessorChainBuilder = telemetryConfiguration.DefaultTelemetrySink.TelemetryProcessorChainBuilder;
            // Use only registers the factory and Build assembles the chain, so Build must follow
            // every Use for the processor to see items. The processor gets this object directly,
            // because Instance is not usable while the constructor is still running.
            telemetryProcessorChainBuilder.Use(next => new ZalbevanTelemetryProcessor(next, this));
            telemetryProcessorChainBuilder.Build();

            this._telemetryClient = new TelemetryClient(telemetryConfiguration);
            this._telemetryClient.InstrumentationKey = "YOUR_INSTRUMENTATION_KEY";
            // A fresh GUID per process, also copied into the SessionId global property below, so
            // all items from one run share it.
            this._telemetryClient.Context.Session.Id = Guid.NewGuid().ToString();
            this._telemetryClient.Context.Device.OperatingSystem = Environment.OSVersion.ToString();
            // Device.Id and the ComputerId property both carry InstanceUniqueId's value.
            this._telemetryClient.Context.Device.Id = InstanceUniqueId.Instance.UniqueId;
            this._telemetryClient.Context.GlobalProperties["ComputerId"] = InstanceUniqueId.Instance.UniqueId;
            this._telemetryClient.Context.GlobalProperties["SessionId"] = this._telemetryClient.Context.Session.Id;
            // Captured once at initialization, so it records when telemetry started, not when each
            // item was sent; format "s" is the sortable ISO 8601 pattern without a time zone.
            this._telemetryClient.Context.GlobalProperties["TimestampUtc"] = DateTime.UtcNow.ToString("s");
            // This runs before PersonalDataConsent is read from settings below, so the stored
            // setting is read here directly; SetPersonalDataConsent refreshes it later.
            this._telemetryClient.Context.GlobalProperties["PersonalDataConsent"] = ZalbevanSettings.Instance.Get("PersonalDataConsent", false).ToString();
            this._telemetryClient.Context.GlobalProperties["SystemVersion"] = Environment.OSVersion.ToString();
            this._telemetryClient.Context.GlobalProperties["SystemBitness"] = Environment.Is64BitOperatingSystem ? "64" : "32";
            this._telemetryClient.Context.GlobalProperties["SystemPlatform"] = Helpers.GetOperatingSystem().ToString();
            this._telemetryClient.Context.GlobalProperties["SystemLanguage"] = Thread.CurrentThread.CurrentCulture.EnglishName;
            this._telemetryClient.Context.GlobalProperties["RuntimeVersion"] = RuntimeInformation.FrameworkDescription;
            this._telemetryClient.Context.GlobalProperties["ZalbevanProcessRuntime"] = Helpers.ProcessDotNetVersion();
            this._telemetryClient.Context.GlobalProperties["ZalbevanProcessName"] = Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.ModuleName);
            this._telemetryClient.Context.GlobalProperties["ZalbevanVersion"] = Helpers.ZalbevanSoftwareVersion.ToString();
            this._telemetryClient.Context.GlobalProperties["ZalbevanBitness"] = Helpers.ProcessBitness.ToString();
            this._telemetryClient.Context.GlobalProperties["ZalbevanBuild"] = Helpers.IsDebugBuild() ? "Debug" : "Release";
            this._telemetryClient.Context.GlobalProperties["ZalbevanType"] = Helpers.ZalbevanSoftwareType.ToString();
            this._telemetryClient.Context.GlobalProperties["DebuggerAttached"] = Debugger.IsAttached.ToString();
            this._telemetryClient.Context.GlobalProperties["DebuggerLogging"] = Debugger.IsLogging().ToString();

            // Internal, beta, debugger-attached and debug builds are on by default; otherwise the
            // stored EnableTelemetry setting, false when absent, decides.
            var enableTelemetryByDefault = Helpers.IsInternalVersion || Helpers.IsBetaVersion || Helpers.IsDebuggerAttached() || Helpers.IsDebugBuild();
            Tracer.Trace($"Telemetry enabled by default {enableTelemetryByDefault}");
            // Because of the OR, a stored false cannot switch off a default-on build at startup;
            // only a later EnableTelemetry(false) call does, for the rest of that process.
            this.IsEnabled = enableTelemetryByDefault || ZalbevanSettings.Instance.Get("EnableTelemetry", false);
            Tracer.Trace($"Telemetry enabled {this.IsEnabled}");

            this.PersonalDataConsent = ZalbevanSettings.Instance.Get("PersonalDataConsent", false);
            Tracer.Trace($"Personal data consent {this.PersonalDataConsent}");

            Tracer.Trace("Telemetry initialized");
        }
        
        public void EnableTelemetry(bool enable)
        {
            Tracer.Trace($"Enabling telemetry by user request ({enable})");
            // Changes IsEnabled for this process and persists it; it does not undo
            // DisableTelemetry set on the configuration during initialization.
            this.IsEnabled = enable;
            ZalbevanSettings.Instance.Set("EnableTelemetry", this.IsEnabled);
        }

        public void SetPersonalDataConsent(bool set)
        {
            Tracer.Trace($"Set personal data consent by user request ({set})");
            this.PersonalDataConsent = set;
            // The client is null if initialization failed early; the consent flag and stored
            // setting are still updated.
            if (this._telemetryClient != null)
            {
                this._telemetryClient.Context.GlobalProperties["PersonalDataConsent"] = this.PersonalDataConsent.ToString();
            }
            ZalbevanSettings.Instance.Set("PersonalDataConsent", this.PersonalDataConsent);
        }

        public void Flush()
        {            
            try
            {
                // Flushing is skipped while disabled, so items queued before a disable call are
                // not pushed by this method.
                if (this.IsEnabled)
                {
                    this.FlushInternal();
                }
            }
            catch (Exception exception)
            {
                Tracer.Error(exception, "Cannot flush telemetry");
            }
        }

        private void FlushInternal()
        {
            Tracer.Verbose("Telemetry flush");
            this._telemetryClient?.Flush();
        }

        /// <summary>
        /// Turns the public, readable, non-indexed instance properties of propertiesObject into
        /// string properties and sends them through the enum TrackEvent. A null propertiesObject
        /// throws inside the try and is only traced.
        /// </summary>
        public void TrackObjectEvent(ZalbevanTelemetryEventType telemetryEventType, object propertiesObject, string prefix = null)
        {
            try
            {
                // Check if telemetry is disabled
                if (!this.IsEnabled)
                {
                    return;
                }

                // Collect telemetry properties from object
                var properties = new Dictionary<string, string>();
                var propertyInfos = propertiesObject.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                foreach (var propertyInfo in propertyInfos)
                {
                    // Check if property can be queried
                    if (!propertyInfo.CanRead)
                    {
                        continue;
                    }

                    // Skip indexed properties
                    if (null != propertyInfo.GetIndexParameters() && propertyInfo.GetIndexParameters().Length > 0)
                    {
                        continue;
                    }

                    // Compose property name
                    var name = string.IsNullOrEmpty(prefix) || propertyInfo.Name.StartsWithNoCase(prefix) ? propertyInfo.Name : prefix + propertyInfo.Name;

                    // Get property value and save into telemetry properties
                    var value = propertyInfo.GetValue(propertiesObject)?.ToString();
                    // A later property overwrites an earlier one with the same composed name. For
                    // example, with prefix "Plugin", Name and PluginName both map to "PluginName".
                    // GetProperties has no guaranteed order, so which one wins is not fixed. Null
                    // values are stored as null.
                    properties[name] = value;
                }

                // Track telemetry event
                this.TrackEvent(telemetryEventType, properties);

            }
            catch (Exception exception)
            {
                Tracer.Error(exception, "Cannot track telemetry object event");
            }
        }

        public void TrackEvent(ZalbevanTelemetryEventType telemetryEventType, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null)
        {
            try
            {
                // Check if telemetry is disabled
                if (!this.IsEnabled)
                {
                    return;
                }

                // These five lifecycle and device-connection types return without being sent; all
                // others go out under their enum name through the string overload, which checks
                // IsEnabled again.
                switch (telemetryEventType)
                {
                    case ZalbevanTelemetryEventType.ZalbevanStarted:
                    case ZalbevanTelemetryEventType.ZalbevanStopped:
                    case ZalbevanTelemetryEventType.DeviceDiscovered:
                    case ZalbevanTelemetryEventType.DeviceDisconnected:
                    case ZalbevanTelemetryEventType.DeviceNotConnected:
                        return;

                    default:
                        this.TrackEvent(telemetryEventType.ToString(), properties, metrics);
                        break;
                }
            }
            catch (Exception exception)
            {
                Tracer.Error(exception, "Cannot track telemetry object event");
            }
        }

        public void TrackEvent(string telemetryEventName, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null)
        {
            try
            {
                if (this.IsEnabled)
                {
                    this.TrackEventInternal(telemetryEventName, properties, metrics);
                }
            }
            catch (Exception exception)
            {
                Tracer.Error(exception, "Cannot track telemetry event");
            }
        }

        /// <summary>
        /// The client call runs inside the delegate given to Helpers.StartNewTask, and
        /// DenyChildAttach stops tasks started inside it from attaching as children. The properties
        /// and metrics dictionaries are captured as they are, with no copy made here.
        /// </summary>
        private void TrackEventInternal(string telemetryEventName, IDictionary<string, string> properties, IDictionary<string, double> metrics)
            => Helpers.StartNewTask(() =>
            {
                Tracer.Verbose($"Telemetry event '{telemetryEventName}'");
                this._telemetryClient?.TrackEvent(telemetryEventName, properties, metrics);
            }, TaskCreationOptions.DenyChildAttach);

        public void TrackException(Exception exception, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null)
        {
            try
            {
                if (this.IsEnabled)
                {
                    this.TrackExceptionInternal(exception, properties, metrics);
                }
            }
            catch (Exception e)
            {
                Tracer.Error(e, "Cannot track telemetry exception");
            }
        }

        /// <summary>
        /// Unlike events, exceptions are sent synchronously on the caller's thread.
        /// </summary>
        private void TrackExceptionInternal(Exception exception, IDictionary<string, string> properties, IDictionary<string, double> metrics)
        {
            Tracer.Verbose($"Telemetry exception '({exception?.GetType()?.Name}) {exception?.Message}'");
            this._telemetryClient?.TrackException(exception, properties, metrics);
        }

        /// <summary>
        /// Picks a file-name label per telemetry type. Most types use their Name, exceptions use
        /// the exception's full type name and traces use "Trace". Anything else, including null,
        /// which no type pattern matches, is labelled "Unknown".
        /// </summary>
        internal void LogTelemetryItem(ITelemetry telemetryItem)
        {
            if (string.IsNullOrEmpty(this._logDirectoryPath))
            {
                return;
            }
            switch (telemetryItem)
            {
                case AvailabilityTelemetry telemetry:
                    this.LogTelemetryItem(telemetry, telemetry.Name);
                    break;

                case DependencyTelemetry telemetry:
                    this.LogTelemetryItem(telemetry, telemetry.Name);
                    break;

                case EventTelemetry telemetry:
                    this.LogTelemetryItem(telemetry, telemetry.Name);
                    break;

                case ExceptionTelemetry telemetry:
                    // A null Exception gives a null label, so the file name is the timestamp
                    // followed by "_.log".
                    this.LogTelemetryItem(telemetry, telemetry.Exception?.GetType().FullName);
                    break;

                case MetricTelemetry telemetry:
                    this.LogTelemetryItem(telemetry, telemetry.Name);
                    break;

                case PageViewTelemetry telemetry:
                    this.LogTelemetryItem(telemetry, telemetry.Name);
                    break;

                case PageViewPerformanceTelemetry telemetry:
                    this.LogTelemetryItem(telemetry, telemetry.Name);
                    break;

                case RequestTelemetry telemetry:
                    this.LogTelemetryItem(telemetry, telemetry.Name);
                    break;

                case TraceTelemetry telemetry:
                    this.LogTelemetryItem(telemetry, "Trace");
                    break;

                default:
                    this.LogTelemetryItem(telemetryItem, "Unknown");
                    break;
            }
        }

        private void LogTelemetryItem(object telemetryItem, string telemetryEventName)
        {
            // The name is Tracer.GetDateTime(), an underscore, the label and ".log"; an event
            // named PluginLoaded gives "<timestamp>_PluginLoaded.log".
            var telemetryFilePath = Path.Combine(this._logDirectoryPath, Tracer.GetDateTime() + "_" + telemetryEventName + ".log");
            JsonHelpers.SerializeAnyObjectToFile(telemetryItem, telemetryFilePath);
        }

        /// <summary>
        /// Grants each eventId once per process: the first call for "PluginStats" returns true and
        /// records it, and every later call returns false. Keys are compared with
        /// StringExtensions.StringComparerNoCase, and a null eventId makes ContainsKey throw
        /// ArgumentNullException.
        /// </summary>
        public bool CanSendDailyUsageReport(string eventId)
        {
            if (this._dailyUsageEvents.ContainsKey(eventId))
            {
                return false;
            }

            this._dailyUsageEvents[eventId] = 0;
            return true;
        }
    }
}
