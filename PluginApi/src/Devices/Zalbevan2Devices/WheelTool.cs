/*
 * Defines the base for wheel tools, which render a 310 by 310 image for the round display and
 * reach the host only through events: DrawRequest, ExecuteRequest and VibrateRequest. The host
 * calls SetActions and Init, which loads the parameters and runs OnInit, and then Start. Pause,
 * Resume and Stop decide whether Draw forwards anything. Input arrives through ProcessAction,
 * ProcessEncoderEvent and ProcessTouchEvent and is passed on to virtual hooks. The analog clock
 * tool redraws from its own repeating timer and builds each frame under a lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Timers;

namespace Zalbevan.Devices.Zalbevan2Devices
{
    /// <summary>
    /// Tool with no group name that always shows one embedded image and keeps every input hook at
    /// its empty base behavior.
    /// </summary>
    public class WheelToolDefault : WheelTool
    {
        public WheelToolDefault()
            : base("WheelToolDefault_DisplayName", null)
        {
        }

        protected override BitmapImage CreateImage() => EmbeddedResources.ReadImage("WheelToolDefault.png");
    }

    public abstract class WheelTool
    {
        /// <summary>
        /// Guards only the IsStarted changes made in Start and Stop.
        /// </summary>
        private readonly Object _lockObject;

        /// <summary>
        /// Lookups supplied by SetActions; until then each stays null and the matching Get helper
        /// returns null.
        /// </summary>
        private Func<String, PluginAction> _actionGetPluginAction;

        private Func<String, PluginImageSize, BitmapImage> _actionGetActionImage;

        private Func<String, PluginImageSize, String> _actionGetActionDisplayName;

        /// <summary>
        /// One-shot timer used by DrawDelayed to merge a burst of redraw requests into a single
        /// Draw.
        /// </summary>
        private readonly System.Timers.Timer _drawTimer;

        /// <summary>
        /// Current settings, exposed read-only by GetParameters and replaced as a whole by
        /// UpdateParameters.
        /// </summary>
        protected readonly StringDictionaryNoCase _parameters;

        protected INativeApi NativeApi { get; private set; }

        protected INativeMethods NativeMethods { get; private set; }

        protected Plugin Plugin { get; private set; }

        protected Object Owner { get; private set; }

        public Boolean IsStarted { get; private set; }

        public Boolean IsPaused { get; private set; }

        /// <summary>
        /// Uses the runtime type name, so each derived tool gets its own template name without
        /// setting it.
        /// </summary>
        public String TemplateName => this.GetType().Name;

        public String TemplateDisplayName { get; }

        public String TemplateGroupName { get; }

        public String TemplateDescription { get; protected set; }

        public Boolean LockOnStart { get; protected set; }

        public virtual Boolean IsConfigurable => true;

        /// <summary>
        /// With no subscriber, draws and vibrations are dropped silently, while an execute request
        /// also logs an error.
        /// </summary>
        public event EventHandler<WheelToolExecuteRequestEventArgs> ExecuteRequest;

        public event EventHandler<WheelToolDrawRequestEventArgs> DrawRequest;

        public event EventHandler<WheelToolVibrateRequestEventArgs> VibrateRequest;

        protected WheelTool(String templateDisplayName, String templateGroupName)
        {
            this._lockObject = new Object();
            this._parameters = new StringDictionaryNoCase();
            this._drawTimer = new System.Timers.Timer();
            // A null display name throws here; the group name may be null, as WheelToolDefault
            // passes.
            ObjectExtensions.CheckNullArgument(templateDisplayName, "templateDisplayName");
            this.TemplateDisplayName = templateDisplayName;
            this.TemplateGroupName = templateGroupName;
            this._drawTimer.Elapsed += new ElapsedEventHandler(this.OnDrawTimerElapsed);
            // With AutoReset false the timer fires once and then reports Enabled as false, which
            // DrawDelayed uses to tell whether a draw is still pending.
            this._drawTimer.AutoReset = false;
        }

        public IReadOnlyDictionary<String, String> GetParameters() => this._parameters;

        public virtual void SetDefaultParameters(Dictionary<String, String> parameters) => parameters?.Clear();

        public void SetActions(Func<String, PluginAction> actionGetPluginAction, Func<String, PluginImageSize, BitmapImage> actionGetActionImage, Func<String, PluginImageSize, String> actionGetActionDisplayName)
        {
            this._actionGetPluginAction = actionGetPluginAction;
            this._actionGetActionImage = actionGetActionImage;
            this._actionGetActionDisplayName = actionGetActionDisplayName;
        }

        /// <summary>
        /// NativeMethods is null when nativeApi is null. Because this ends in UpdateParameters,
        /// OnInit runs on every Init.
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
        /// A null dictionary falls back to SetDefaultParameters on the tool's own set; otherwise
        /// the set is cleared and the given entries are copied in. OnInit always runs afterwards,
        /// so overrides see the new values.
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
                GenericCollectionExtensions.AddRange(this._parameters, parameters);
            }
            this.OnInit();
        }

        /// <summary>
        /// OnStart runs only once per start. IsStarted is set after it returns, so any Draw called
        /// inside OnStart is ignored.
        /// </summary>
        public void Start()
        {
            lock (this._lockObject)
            {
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
                    // IsStarted is cleared before OnStop, so draws triggered during shutdown are
                    // already suppressed.
                    this.IsStarted = false;
                    this.OnStop();
                }
            }
        }

        /// <summary>
        /// Not guarded by IsPaused: a second call runs OnPause again. IsStarted is left as it is.
        /// </summary>
        public void Pause()
        {
            this.IsPaused = true;
            this.OnPause();
        }

        /// <summary>
        /// Acts only after Pause. The immediate Draw refreshes the display, because draws were
        /// dropped while paused, and it does nothing if the tool is stopped.
        /// </summary>
        public void Resume()
        {
            if (this.IsPaused)
            {
                this.IsPaused = false;
                this.OnResume();
                this.Draw();
            }
        }

        private void OnWheelPageParameterModified(Object _, PluginLayout2WheelPage.WheelPageParameterModifiedEventArgs args) => this.OnParameterModified(args.ParameterName);

        public Boolean ProcessAction(String actionName, String actionParameter, Int32 valueDiff) => this.OnAction(actionName, actionParameter, valueDiff);

        public void ProcessEncoderEvent(DeviceEncoderEvent deviceEncoderEvent) => this.OnEncoderEvent(deviceEncoderEvent);

        public void ProcessTouchEvent(DeviceTouchEvent deviceTouchEvent) => this.OnTouchEvent(deviceTouchEvent);

        protected virtual void OnInit()
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnResume()
        {
        }

        /// <summary>
        /// The base reaction to a changed parameter is an immediate redraw.
        /// </summary>
        protected virtual void OnParameterModified(String parameterName) => this.Draw();

        protected virtual void OnEncoderEvent(DeviceEncoderEvent encoderEvent)
        {
        }

        protected virtual void OnTouchEvent(DeviceTouchEvent touchEvent)
        {
        }

        protected virtual Boolean OnAction(String actionName, String actionParameter, Int32 valueDiff) => false;

        /// <summary>
        /// Init with null parameters replaces the current settings with the defaults, so a preview
        /// can be made for a tool that was never started.
        /// </summary>
        public virtual BitmapImage GetDemoImage(INativeApi nativeApi, Plugin plugin)
        {
            this.Init(nativeApi, plugin, null, null);
            return this.CreateDemoImage();
        }

        protected virtual BitmapImage CreateDemoImage() => this.CreateImage();

        public virtual BitmapImage GetImage() => this.CreateImage();

        protected BitmapBuilder CreateBitmapBuilder() => new BitmapBuilder(310, 310);

        protected abstract BitmapImage CreateImage();

        /// <summary>
        /// Returns defaultValue only when the name is absent; a stored empty string is returned as
        /// it is.
        /// </summary>
        protected String GetParameter(String parameterName, String defaultValue = null)
        {
            String text;
            return !this._parameters.TryGetValueSafe(parameterName, out text) ? defaultValue : text;
        }

        /// <summary>
        /// Splits a multi-line value into lines, drops empty ones and pads with empty strings up to
        /// expectedCount. For example, "A\r\n\r\nB" with 4 gives A, B, "", "". Longer lists are not
        /// cut, and -1 means no padding.
        /// </summary>
        protected String[] GetParameters(String parameterName, Int32 expectedCount = -1)
        {
            var list = new List<String>();
            
            foreach (var text in GetParameter(parameterName, "").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                list.Add(text);
            }
            for (var i = list.Count; i < expectedCount; i++)
            {
                list.Add("");
            }
            return list.ToArray();
        }

        protected void ExecuteAction(String actionName, String actionParameter, Int32 valueDiff)
        {
            // Names starting with '/' go to the generic plugin, and all other names go to this
            // tool's plugin; if Plugin is null, a null plugin name is passed.
            var pluginName = actionName.StartsWith('/') ? CommonStrings.GenericPluginName : this.Plugin?.Name;
            this.ExecuteAction(ActionString.ToString(pluginName, actionName, actionParameter), valueDiff);
        }

        /// <summary>
        /// Logs when nobody listens but returns normally; the action simply does not run.
        /// </summary>
        protected void ExecuteAction(String actionName, Int32 valueDiff)
        {
            if (this.ExecuteRequest == null)
            {
                Tracer.Error("Execute request handler is null");
            }
            this.ExecuteRequest?.Invoke(this, new WheelToolExecuteRequestEventArgs(actionName, valueDiff));
        }

        /// <summary>
        /// Fires on a timer thread, so Draw and CreateImage can run at the same time as input
        /// handling.
        /// </summary>
        private void OnDrawTimerElapsed(Object _, ElapsedEventArgs __) => this.Draw();

        /// <summary>
        /// If a draw is already pending, the call is ignored along with its interval, so a burst of
        /// calls yields one Draw about interval milliseconds after the first.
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
        /// The image is disposed as soon as the DrawRequest handlers return, so a handler that
        /// needs the pixels later must copy them.
        /// </summary>
        protected void Draw()
        {
            if (!this.CanDraw())
            {
                return;
            }
            using (var image = this.CreateImage())
            {
                this.Draw(image);
            }
        }

        protected void Draw(BitmapImage bitmap)
        {
            if (!this.CanDraw())
            {
                return;
            }
            // Covers CreateImage returning null when a frame could not be built.
            if (bitmap == null)
            {
                return;
            }
            this.DrawRequest?.Invoke(this, new WheelToolDrawRequestEventArgs(bitmap));
        }

        private Boolean CanDraw() => this.IsStarted && !this.IsPaused;

        protected void Vibrate(Int32 waveformIndex = -1) => this.VibrateRequest?.Invoke(this, new WheelToolVibrateRequestEventArgs(waveformIndex));

        protected PluginAction GetPluginAction(String actionName) => this._actionGetPluginAction?.Invoke(actionName);

        protected BitmapImage GetActionImage(String actionName, PluginImageSize imageSize) => this._actionGetActionImage?.Invoke(actionName, imageSize);

        protected String GetActionDisplayName(String actionName, PluginImageSize imageSize) => this._actionGetActionDisplayName?.Invoke(actionName, imageSize);
    }

    public class WheelToolExecuteRequestEventArgs
    {
        private readonly String _actionName;

        private readonly Int32 _valueDiff;

        public String ActionName => this._actionName;

        public Int32 ValueDiff => this._valueDiff;

        public WheelToolExecuteRequestEventArgs(String actionName, Int32 valueDiff)
        {
            this._actionName = actionName;
            this._valueDiff = valueDiff;
        }
    }

    /// <summary>
    /// In Draw() the image is disposed right after the event is raised, so it is valid only during
    /// the handler call.
    /// </summary>
    public class WheelToolDrawRequestEventArgs : EventArgs
    {
        private readonly BitmapImage _image;

        public BitmapImage Image => this._image;

        public WheelToolDrawRequestEventArgs(BitmapImage image) => this._image = image;
    }

    public class WheelToolVibrateRequestEventArgs
    {
        private readonly Int32 _waveformIndex;

        public Int32 WaveformIndex => this._waveformIndex;

        public WheelToolVibrateRequestEventArgs(Int32 waveformIndex) => this._waveformIndex = waveformIndex;
    }

    /// <summary>
    /// One-button clock that draws the hour and minute hands over an embedded dial, adding a second
    /// hand only while started, and reuses one BitmapBuilder for every frame.
    /// </summary>
    public sealed class WheelToolAnalogClock : WheelToolGeneric, IDisposable
    {
        private readonly BitmapBuilder _bitmapBuilder;

        private readonly BitmapImage _clockImage;

        /// <summary>
        /// Repeating timer, since AutoReset defaults to true, firing every 256 ms; it is separate
        /// from the base class's one-shot timer.
        /// </summary>
        private readonly System.Timers.Timer _drawTimer = new System.Timers.Timer(256.0);

        private readonly BitmapColor _clockHourColor = BitmapColor.White;

        /// <summary>
        /// Used for the second hand and the center dot; the hour and minute hands both use
        /// _clockHourColor.
        /// </summary>
        private readonly BitmapColor _clockMinuteColor = new BitmapColor(160, 160, 160);

        /// <summary>
        /// Keeps timer ticks and other draw callers from using _bitmapBuilder at the same time.
        /// </summary>
        private readonly Object _lockObject = new Object();

        private Boolean _isDisposed;

        public WheelToolAnalogClock()
            : base("WheelToolAnalogClock_DisplayName", "WheelToolAnalogClock_GroupName", 1)
        {
            this._clockImage = EmbeddedResources.ReadImage("WheelToolAnalogClock.Dial.png");
            this._bitmapBuilder = this.CreateBitmapBuilder();
        }

        public override void SetDefaultParameters(Dictionary<String, String> parameters)
        {
            parameters.Clear();
            parameters.Add("ButtonAction_DisplayName", ActionString.ToString("Control2Plugin", null));
            parameters.Add("WatchTouchAction_DisplayName", ActionString.ToString("WatchControl2Plugin", null));
        }

        /// <summary>
        /// Returns 0 for every position, so all touch coordinates map to the same index.
        /// </summary>
        protected override Int32 GetButtonIndex(Int32 x, Int32 y) => 0;

        protected override void OnStart()
        {
            // The handler is attached here and detached in OnStop, so starting again after Stop
            // does not attach it twice.
            this._drawTimer.Elapsed += this.OnTimerElapsed;
            this._drawTimer.Start();
        }

        protected override void OnStop()
        {
            this._drawTimer.Stop();
            this._drawTimer.Elapsed -= this.OnTimerElapsed;
        }

        /// <summary>
        /// Pause and resume only stop and restart the timer, and the handler stays attached; the
        /// base Resume also draws once at once.
        /// </summary>
        protected override void OnPause() => this._drawTimer.Stop();

        protected override void OnResume() => this._drawTimer.Start();

        private void OnTimerElapsed(Object _, ElapsedEventArgs __) => this.Draw();

        /// <summary>
        /// Draw already requires IsStarted, so frames sent to the display always include the second
        /// hand.
        /// </summary>
        protected override BitmapImage CreateImage() => this.CreateAnalogClockImage(this.IsStarted);

        protected override BitmapImage CreateDemoImage() => this.CreateAnalogClockImage(true);

        private BitmapImage CreateAnalogClockImage(Boolean isStarted)
        {
            // Waits at most 10 ms for the frame lock. On timeout it returns null and Draw skips
            // the frame, so overlapping ticks drop frames instead of queuing them.
            if (!Monitor.TryEnter(this._lockObject, 10))
            {
                Tracer.Warning(String.Format("Frame lock timeout <{0}ms>", 10));
                return null;
            }
            BitmapImage result;
            try
            {
                // A tick that comes after Dispose finds the builder released.
                if (this._isDisposed)
                {
                    return null;
                }

                this.DrawAnalogClock(isStarted);
                // The image is taken inside the lock so the next frame cannot start changing the
                // builder first.
                result = this._bitmapBuilder.ToImage();
            }
            finally
            {
                Monitor.Exit(this._lockObject);
            }
            return result;
        }

        private void DrawAnalogClock(Boolean isStarted)
        {
            // Because the builder is reused, the transform is reset and the dial repainted before
            // every frame.
            this._bitmapBuilder.ResetMatrix();
            this._bitmapBuilder.SetBackgroundImage(this._clockImage);
            this._bitmapBuilder.TranslateToCenter();
            var now = DateTime.Now;
            // Fractional minutes and hours make the hands move smoothly: at 3:30:30, minutes is
            // 30.5 and hours is about 3.508.
            var minutes = now.Minute + now.Second / 60.0;
            var hours = now.Hour + minutes / 60.0;
            // Angles are in radians: a fixed offset plus one full turn (2π) per 12 hours for the
            // hour hand and per 60 minutes for the minute hand. At 3:30:00 the hour hand is 3.5/12
            // of a turn past the offset.
            var hourAngle = -Math.PI / 2 + Math.Tau * hours / 12.0;
            var minuteAngle = -Math.PI / 2 + Math.Tau * minutes / 60.0;
            // Each hand is a line from its tip to the center with a disc at the tip. The hour hand
            // is length 6 and width 4, and the minute hand is length 10 and width 2.
            this._bitmapBuilder.DrawLine(6f * SingleMath.Cos(hourAngle), 6f * SingleMath.Sin(hourAngle), 0, 0, this._clockHourColor, 4);
            this._bitmapBuilder.FillCircle(6f * SingleMath.Cos(hourAngle), 6f * SingleMath.Sin(hourAngle), 2, this._clockHourColor);
            this._bitmapBuilder.DrawLine(10f * SingleMath.Cos(minuteAngle), 10f * SingleMath.Sin(minuteAngle), 0, 0, this._clockHourColor, 2);
            this._bitmapBuilder.FillCircle(10f * SingleMath.Cos(minuteAngle), 10f * SingleMath.Sin(minuteAngle), 1, this._clockHourColor);
            if (isStarted)
            {
                // Uses one turn per 60 seconds, with a short tail drawn on the opposite side of
                // the center.
                var secondAngle = -Math.PI / 2 + Math.Tau * now.Second / 60.0;
                this._bitmapBuilder.DrawLine(8f * SingleMath.Cos(secondAngle), 8f * SingleMath.Sin(secondAngle), 0, 0, this._clockMinuteColor, 1);
                this._bitmapBuilder.DrawLine(-2f * SingleMath.Cos(secondAngle), -2f * SingleMath.Sin(secondAngle), 0, 0, this._clockMinuteColor, 1);
            }
            // Drawn last so it covers the point where the hands meet.
            this._bitmapBuilder.FillCircle(0, 0, 4, this._clockMinuteColor);
        }

        /// <summary>
        /// Releases the dial image, the builder and the timer without changing IsStarted.
        /// </summary>
        public void Dispose()
        {
            // Under the frame lock, so a tick still drawing finishes before the builder goes.
            lock (this._lockObject)
            {
                this._isDisposed = true;
                this._clockImage.Dispose();
                this._bitmapBuilder.Dispose();
            }

            this._drawTimer.Stop();
            this._drawTimer.Dispose();
        }
    }
}
