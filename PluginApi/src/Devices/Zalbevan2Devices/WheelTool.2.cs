/*
 * Base class for a tool shown on a wheel page. The host wires it up with SetActions and Init,
 * drives it through Start, Stop, Pause and Resume, and forwards input through ProcessAction,
 * ProcessEncoderEvent and ProcessTouchEvent. Subclasses override the protected On... hooks and
 * CreateImage, and reach the host by raising ExecuteRequest, DrawRequest or VibrateRequest through
 * ExecuteAction, Draw and Vibrate. Images reach subscribers only while the tool is started and not
 * paused. Each Init or UpdateParameters call replaces or reloads the parameter store before OnInit
 * runs.
 */
namespace Zalbevan.Devices.Zalbevan2Devices;

using System;
using System.Collections.Generic;
using System.Timers;

public abstract class WheelTool
{
    /// <summary>
    /// Guards the IsStarted check-and-set in Start and Stop, so OnStart and OnStop run once per
    /// transition even when called from several threads; Pause and Resume do not take this lock.
    /// </summary>
    private readonly Object _lockObject = new();

    /// <summary>
    /// Parameter store read by GetParameter and exposed read-only by GetParameters();
    /// UpdateParameters refills it before OnInit runs.
    /// </summary>
    protected readonly StringDictionaryNoCase _parameters = [];

    #region Private Fields

    private INativeApi _nativeApi;

    private INativeMethods _nativeMethods;

    private Plugin _plugin;

    private Object _owner;

    private Boolean _isStarted;

    private Boolean _isPaused;

    private readonly String _templateDisplayName;

    private readonly String _templateGroupName;

    private String _templateDescription;

    private Boolean _lockOnStart;

    /// <summary>
    /// One-shot timer, since AutoReset is false, used by DrawDelayed; its Elapsed handler runs on a
    /// thread-pool thread, so the resulting Draw can overlap other calls into the tool.
    /// </summary>
    private readonly Timer _drawTimer = new();

    #endregion

    #region WheelTool Requests

    public event EventHandler<WheelToolExecuteRequestEventArgs> ExecuteRequest;

    public event EventHandler<WheelToolDrawRequestEventArgs> DrawRequest;

    public event EventHandler<WheelToolVibrateRequestEventArgs> VibrateRequest;

    #endregion

    #region Tool Methods

    /// <summary>
    /// Lookups supplied by SetActions; until then they are null and GetPluginAction, GetActionImage
    /// and GetActionDisplayName return null.
    /// </summary>
    private Func<String, PluginAction> _actionGetPluginAction;
    private Func<String, PluginImageSize, BitmapImage> _actionGetActionImage;
    private Func<String, PluginImageSize, String> _actionGetActionDisplayName;

    #endregion

    #region Protected Properties

    protected INativeApi NativeApi
    {
        get => this._nativeApi;
        private set => this._nativeApi = value;
    }

    protected INativeMethods NativeMethods
    {
        get => this._nativeMethods;
        private set => this._nativeMethods = value;
    }

    protected Plugin Plugin
    {
        get => this._plugin;
        private set => this._plugin = value;
    }

    protected Object Owner
    {
        get => this._owner;
        private set => this._owner = value;
    }

    #endregion

    #region Public Properties

    public Boolean IsStarted
    {
        get => this._isStarted;
        private set => this._isStarted = value;
    }

    public Boolean IsPaused
    {
        get => this._isPaused;
        private set => this._isPaused = value;
    }

    public String TemplateName => this.GetType().Name;

    public String TemplateDisplayName => this._templateDisplayName;

    public String TemplateGroupName => this._templateGroupName;

    public String TemplateDescription
    {
        get => this._templateDescription;
        protected set => this._templateDescription = value;
    }

    public Boolean LockOnStart
    {
        get => this._lockOnStart;
        protected set => this._lockOnStart = value;
    }

    public virtual Boolean IsConfigurable => false;

    #endregion

    #region Constructors

    /// <summary>
    /// templateDisplayName must not be null; templateGroupName may be, as WheelToolDefault passes
    /// null. The draw timer is wired here once, so DrawDelayed needs no setup.
    /// </summary>
    protected WheelTool(String templateDisplayName, String templateGroupName)
    {
        ObjectExtensions.CheckNullArgument(templateDisplayName, nameof(templateDisplayName));
        this._templateDisplayName = templateDisplayName;
        this._templateGroupName = templateGroupName;
        this._drawTimer.Elapsed += this.OnDrawTimerElapsed;
        this._drawTimer.AutoReset = false;
    }

    #endregion

    #region Init Methods

    public IReadOnlyDictionary<String, String> GetParameters() => this._parameters;

    /// <summary>
    /// The base default is an empty set, and a null dictionary is ignored; UpdateParameters passes
    /// the live _parameters store here when it gets null.
    /// </summary>
    public virtual void SetDefaultParameters(Dictionary<String, String> parameters) => parameters?.Clear();

    public void SetActions(
        Func<String, PluginAction> actionGetPluginAction,
        Func<String, PluginImageSize, BitmapImage> actionGetActionImage,
        Func<String, PluginImageSize, String> actionGetActionDisplayName)
    {
        this._actionGetPluginAction = actionGetPluginAction;
        this._actionGetActionImage = actionGetActionImage;
        this._actionGetActionDisplayName = actionGetActionDisplayName;
    }

    /// <summary>
    /// NativeMethods stays null when nativeApi is null; parameters go through UpdateParameters, so
    /// OnInit runs after every field here is set, and null parameters load the defaults.
    /// </summary>
    public void Init(INativeApi nativeApi, Plugin plugin, Object owner, Dictionary<String, String> parameters)
    {
        this.NativeApi = nativeApi;
        this.NativeMethods = this.NativeApi?.GetNativeMethods();
        this.Plugin = plugin;
        this.Owner = owner;
        this.UpdateParameters(parameters);
    }

    /// <summary>
    /// With null, only SetDefaultParameters touches the store, so an override that adds keys
    /// without clearing keeps old entries; with a dictionary, the store is cleared and refilled
    /// from it. OnInit runs on every call either way.
    /// </summary>
    public void UpdateParameters(Dictionary<String, String> parameters)
    {
        if (parameters == null)
        {
            this.SetDefaultParameters(this._parameters);
        }
        else
        {
            this._parameters.Clear();
            this._parameters.AddRange(parameters);
        }

        this.OnInit();
    }

    #endregion

    #region Execute/Stop Methods

    public void Start()
    {
        lock (this._lockObject)
        {
            // OnStart runs before IsStarted is set, so any Draw attempted inside OnStart is
            // dropped by CanDraw; a second Start does nothing.
            if (!this.IsStarted)
            {
                this.OnStart();
                this.IsStarted = true;
            }
        }
    }

    public void Stop()
    {
        lock (this._lockObject)
        {
            if (this.IsStarted)
            {
                // IsStarted is cleared before OnStop so draws triggered while OnStop tears down
                // timers are suppressed.
                this.IsStarted = false;
                this.OnStop();
            }
        }
    }

    /// <summary>
    /// Sets IsPaused even on a stopped tool, and calls OnPause again if the tool is already paused.
    /// </summary>
    public void Pause()
    {
        this.IsPaused = true;
        this.OnPause();
    }

    public void Resume()
    {
        // Only a paused tool resumes; the immediate Draw refreshes the display and produces
        // nothing unless the tool is started.
        if (this.IsPaused)
        {
            this.IsPaused = false;
            this.OnResume();
            this.Draw();
        }
    }

    /// <summary>
    /// Forwards the page's changed parameter name to OnParameterModified, whose default redraws.
    /// </summary>
    private void OnWheelPageParameterModified(Object sender, PluginLayout2WheelPage.WheelPageParameterModifiedEventArgs e) => this.OnParameterModified(e.ParameterName);

    public Boolean ProcessAction(String actionName, String actionParameter, Int32 valueDiff) => this.OnAction(actionName, actionParameter, valueDiff);

    public void ProcessEncoderEvent(DeviceEncoderEvent deviceEncoderEvent) => this.OnEncoderEvent(deviceEncoderEvent);

    public void ProcessTouchEvent(DeviceTouchEvent deviceTouchEvent) => this.OnTouchEvent(deviceTouchEvent);

    #endregion

    #region Event Methods

    protected virtual void OnInit() { }
    protected virtual void OnStart() { }
    protected virtual void OnStop() { }
    protected virtual void OnPause() { }
    protected virtual void OnResume() { }
    /// <summary>
    /// The default redraw makes a changed parameter visible without any override.
    /// </summary>
    protected virtual void OnParameterModified(String parameterName) => this.Draw();
    protected virtual void OnEncoderEvent(DeviceEncoderEvent encoderEvent) { }
    protected virtual void OnTouchEvent(DeviceTouchEvent touchEvent) { }
    /// <summary>
    /// Returning false reports that the tool did not handle the action.
    /// </summary>
    protected virtual Boolean OnAction(String actionName, String actionParameter, Int32 valueDiff) => false;

    #endregion

    #region Draw

    /// <summary>
    /// Init gets a null owner and null parameters, so defaults load; the tool is not started, so
    /// CreateDemoImage builds the image directly instead of going through Draw.
    /// </summary>
    public virtual BitmapImage GetDemoImage(INativeApi nativeApi, Plugin plugin)
    {
        this.Init(nativeApi, plugin, null, null);
        return this.CreateDemoImage();
    }

    protected virtual BitmapImage CreateDemoImage() => this.CreateImage();

    public virtual BitmapImage GetImage() => this.CreateImage();

    protected abstract BitmapImage CreateImage();

    /// <summary>
    /// Every tool image is 256 by 256 pixels.
    /// </summary>
    protected BitmapBuilder CreateBitmapBuilder() => new(256, 256);

    #endregion

    #region Protected Methods

    /// <summary>
    /// Returns defaultValue when the name is absent.
    /// </summary>
    protected String GetParameter(String parameterName, String defaultValue = null) => this._parameters.TryGetValueSafe(parameterName, out var value) ? value : defaultValue;

    /// <summary>
    /// Splits on both the escape and separator characters and drops empty pieces, then pads with
    /// empty strings up to expectedCount; longer lists are not trimmed, and -1 means no padding.
    /// Example: a value with two items and expectedCount 4 yields the two items and then two empty
    /// strings; a missing parameter yields four empty strings.
    /// </summary>
    protected String[] GetParameters(String parameterName, Int32 expectedCount = -1)
    {
        var parameters = new List<String>();
        var parameterStrings = this.GetParameter(parameterName, "").Split(new[] { PluginConstants.WheelTool.ParametersListEscapeChar, PluginConstants.WheelTool.ParametersListSeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
        for (var i = 0; i < parameterStrings.Length; i += 1)
        {
            var parameterString = parameterStrings[i];
            parameters.Add(parameterString);
        }

        for (var i = parameters.Count; i < expectedCount; i += 1)
        {
            parameters.Add("");
        }

        return parameters.ToArray();
    }

    protected void ExecuteAction(String actionName, String actionParameter, Int32 valueDiff)
    {
        // Names starting with the plugin namespace separator go to the generic plugin; others go
        // to this tool's plugin, whose name is null before Init sets a plugin.
        var pluginName = actionName.StartsWith(PluginConstants.Separators.PluginNamespace) ? CommonStrings.GenericPluginName : this.Plugin?.Name;
        this.ExecuteAction(ActionString.ToString(pluginName, actionName, actionParameter), valueDiff);
    }

    /// <summary>
    /// With no subscriber the request is only logged, then dropped.
    /// </summary>
    protected void ExecuteAction(String actionName, Int32 valueDiff)
    {
        if (this.ExecuteRequest == null)
        {
            Tracer.Error("No one is listening to this request");
        }

        this.ExecuteRequest?.Invoke(this, new WheelToolExecuteRequestEventArgs(actionName, valueDiff));
    }

    private void OnDrawTimerElapsed(Object sender, ElapsedEventArgs e) => this.Draw();

    /// <summary>
    /// Coalesces redraws: while a delayed draw is pending, later calls are ignored, so the first
    /// call's interval wins and one Draw runs when the timer fires.
    /// </summary>
    protected void DrawDelayed(Int32 interval = 100)
    {
        if (!this._drawTimer.Enabled)
        {
            this._drawTimer.Interval = interval;
            this._drawTimer.Start();
        }
    }

    /// <summary>
    /// The image is disposed when this method returns, so DrawRequest handlers must use or copy it
    /// during the call.
    /// </summary>
    protected void Draw()
    {
        if (this.CanDraw())
        {
            using var bitmap = this.CreateImage();
            this.Draw(bitmap);
        }
    }

    /// <summary>
    /// The caller keeps ownership here, so nothing is disposed. A null bitmap, such as the clock
    /// returns when its lock wait times out, is skipped.
    /// </summary>
    protected void Draw(BitmapImage bitmap)
    {
        if (this.CanDraw())
        {
            if (bitmap == null)
            {
                return;
            }

            this.DrawRequest?.Invoke(this, new WheelToolDrawRequestEventArgs(bitmap));
        }
    }

    /// <summary>
    /// The single gate for every draw path, including the delayed timer.
    /// </summary>
    private Boolean CanDraw() => this.IsStarted && !this.IsPaused;

    protected void Vibrate(Int32 waveformIndex = -1) => this.VibrateRequest?.Invoke(this, new WheelToolVibrateRequestEventArgs(waveformIndex));

    protected PluginAction GetPluginAction(String actionName) => this._actionGetPluginAction?.Invoke(actionName);

    protected BitmapImage GetActionImage(String actionName, PluginImageSize imageSize) => this._actionGetActionImage?.Invoke(actionName, imageSize);

    protected String GetActionDisplayName(String actionName, PluginImageSize imageSize) => this._actionGetActionDisplayName?.Invoke(actionName, imageSize);

    #endregion
}
