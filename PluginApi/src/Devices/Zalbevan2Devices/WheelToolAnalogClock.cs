/*
 * Draws a live analog clock over an embedded background image, redrawing every 500 ms while
 * started and not paused. The timer is hooked up in OnStart, unhooked in OnStop, and stopped and
 * restarted with Pause and Resume; each tick calls the base Draw, which calls CreateImage. All
 * frames reuse one BitmapBuilder, so image creation is serialized by _drawLock, and a frame whose
 * lock wait times out is skipped. The demo image shows the hour and minute hands without the
 * seconds hand.
 */
namespace Zalbevan.Devices.Zalbevan2Devices
{
    using System;
    using System.Collections.Generic;
    using System.Timers;

    public sealed class WheelToolAnalogClock : WheelToolGeneric, IDisposable
    {
        /// <summary>
        /// Milliseconds CreateAnalogClockImage waits for _drawLock before giving up on a frame.
        /// </summary>
        private const Int32 LockTimeout = 500;

        /// <summary>
        /// Shared canvas reused for every frame, which is why drawing needs _drawLock.
        /// </summary>
        private readonly BitmapBuilder _bitmapBuilder;
        private readonly BitmapImage _backgroundImage;

        private readonly Timer _timer = new Timer(500);
        private readonly BitmapColor _clockBigHandsColor = BitmapColor.White;
        private readonly BitmapColor _clockSmallHandColor = new BitmapColor(240);
        private readonly Object _drawLock = new Object();

        public WheelToolAnalogClock()
            : base("Analog clock", "Built-in", 1)
        {
            this._backgroundImage = EmbeddedResources.ReadImage("Zalbevan.Devices.Zalbevan2Devices.Tools.AnalogClock.png");
            this._bitmapBuilder = this.CreateBitmapBuilder();
        }

        /// <summary>
        /// Maps the primary action to locking the screen and the two-finger-down action to shift;
        /// clearing first drops any earlier entries from the store.
        /// </summary>
        public override void SetDefaultParameters(Dictionary<String, String> parameters)
        {
            parameters.Clear();
            parameters.Add(WheelToolConstants.ActionNameParameter, ActionString.ToString(ActionId.LockScreen, null));
            parameters.Add(WheelToolConstants.ActionNameParameter2FingersDown, ActionString.ToString(ActionId.Shift, null));
        }

        /// <summary>
        /// Every touch position maps to button 0.
        /// </summary>
        protected override Int32 GetButtonIndex(Int32 x, Int32 y) => 0;

        /// <summary>
        /// The base Start calls this once per start, so Elapsed has one subscription, which OnStop
        /// removes.
        /// </summary>
        protected override void OnStart()
        {
            this._timer.Elapsed += this.OnTimerElapsed;
            this._timer.Start();
        }

        protected override void OnStop()
        {
            this._timer.Stop();
            this._timer.Elapsed -= this.OnTimerElapsed;
        }

        protected override void OnPause() => this._timer.Stop();
        protected override void OnResume() => this._timer.Start();

        private void OnTimerElapsed(Object sender, ElapsedEventArgs args) => this.Draw();

        /// <summary>
        /// The seconds hand is drawn only while the tool is started.
        /// </summary>
        protected override BitmapImage CreateImage() => this.CreateAnalogClockImage(this.IsStarted);

        protected override BitmapImage CreateDemoImage() => this.CreateAnalogClockImage(false);

        private BitmapImage CreateAnalogClockImage(Boolean showTime)
        {
            BitmapImage image = null;
            var lockTaken = false;
            try
            {
                // Timer ticks run on thread-pool threads and can overlap a Resume or parameter
                // redraw; all of them write the shared builder, so only one may draw at a time.
                System.Threading.Monitor.TryEnter(this._drawLock, LockTimeout, ref lockTaken);
                if (lockTaken)
                {
                    this.DrawAnalogClock(showTime);
                    image = this._bitmapBuilder.ToImage();
                }
                else
                {
                    // Returning null makes the base Draw skip this frame.
                    Tracer.Warning($"{nameof(this.CreateAnalogClockImage)} - Lock not taken in {LockTimeout} ms");
                    image = null;
                }
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(this._drawLock);
                }
            }

            return image;
        }

        private void DrawAnalogClock(Boolean showTime)
        {
            // Resetting the matrix before translating keeps offsets from piling up across frames
            // on the reused builder; the origin then sits at the center of the 256 by 256 canvas.
            this._bitmapBuilder.ResetMatrix();
            this._bitmapBuilder.SetBackgroundImage(this._backgroundImage);
            this._bitmapBuilder.TranslateToCenter();
            var time = DateTime.Now;
            // Fractional minutes and hours let the hands move smoothly between marks.
            var minutes = time.Minute + (time.Second / 60f);
            var hours = time.Hour + (minutes / 60f);

            // hours hand
            var angle = (-Math.PI / 2) + (2 * Math.PI * hours / 12);
            // Angles start at -π/2 and make one turn per 12 hours. Example: at 3:30 hours is 3.5,
            // the angle is -π/2 + 7π/12 = π/12, and the 40-pixel hand ends near (38.6, 10.4).
            var x = 40 * SingleMath.Cos(angle);
            var y = 40 * SingleMath.Sin(angle);
            this._bitmapBuilder.DrawLine(x, y, 0, 0, this._clockBigHandsColor, 20);
            this._bitmapBuilder.FillCircle(x, y, 10, this._clockBigHandsColor);

            // minutes hand
            angle = (-Math.PI / 2) + (2 * Math.PI * minutes / 60);
            // One turn per 60 minutes from the same start; at 15 minutes past the hour the angle
            // is 0 and the 60-pixel hand ends at (60, 0).
            x = 60 * SingleMath.Cos(angle);
            y = 60 * SingleMath.Sin(angle);
            this._bitmapBuilder.DrawLine(x, y, 0, 0, this._clockBigHandsColor, 17);
            this._bitmapBuilder.FillCircle(x, y, 8.5f, this._clockBigHandsColor);

            if (showTime)
            {
                // seconds hand
                angle = (-Math.PI / 2) + (2 * Math.PI * time.Second / 60);
                // A 110-pixel hand plus a 20-pixel tail on the opposite side of the center; it
                // uses whole seconds, so it jumps once per second.
                this._bitmapBuilder.DrawLine(110 * SingleMath.Cos(angle), 110 * SingleMath.Sin(angle), 0, 0, this._clockSmallHandColor, 8);
                this._bitmapBuilder.DrawLine(-20 * SingleMath.Cos(angle), -20 * SingleMath.Sin(angle), 0, 0, this._clockSmallHandColor, 8);
            }

            // center point
            this._bitmapBuilder.FillCircle(0, 0, 20, this._clockSmallHandColor);
        }

        /// <summary>
        /// Releases the background image, the shared builder and the timer.
        /// </summary>
        public void Dispose()
        {
            this._backgroundImage.Dispose();
            this._bitmapBuilder.Dispose();
            this._timer.Stop();
            this._timer.Dispose();
        }
    }
}
