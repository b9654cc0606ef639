/*
 * Animates a star field. A 190 ms timer calls Draw, and each CreateImage call moves 200 stars
 * toward the viewer and draws them with a perspective projection. OnInit must fill the stars
 * before the first draw, and CreateImage skips null entries until it does. OnStart and OnStop
 * start and stop the timer. Encoder turns set the speed, limited to 1 through 25.
 */
namespace Zalbevan.Devices.Zalbevan2Devices
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Timers;

    public class WheelToolStarField : WheelTool
    {
        private readonly Timer _animationTimer;
        private const Int32 StarFieldSize = 1000;
        private const Int32 StarFieldDepth = 2000;
        private readonly Random _random = new Random();
        private readonly Star[] _stars = new Star[200];
        /// <summary>
        /// The starting value of 30 is above the cap of 25 and stays in effect until the first
        /// encoder turn. One click then gives 31, which clamps to 25.
        /// </summary>
        private Int32 _speed = 30;

        public WheelToolStarField() : base("Star Field", Tracing.CreateTraceSource())
        {
            this._animationTimer = new Timer(190);
            // System.Timers raises Elapsed on a thread-pool thread, so Draw runs off the thread
            // that created the timer.
            this._animationTimer.Elapsed += (_, _) => this.Draw();
        }

        protected override void OnInit()
        {
            for (var i = 0; i < this._stars.Length; i++)
            {
                // Random.Next excludes its upper bound, so x and y fall in -1000 to 999 and z in 0
                // to 1999.
                this._stars[i] = new Star(this._random.Next(-1000, 1000), this._random.Next(-1000, 1000), this._random.Next(0, 2000));
            }
        }

        protected override void OnStart() => this._animationTimer.Start();

        protected override void OnStop() => this._animationTimer.Stop();

        protected override void OnEncoderEvent(DeviceEncoderEvent deviceEncoderEvent)
        {
            // Turning the dial changes the speed by the click count, and the result is clamped to
            // the range 1 through 25.
            this._speed += deviceEncoderEvent.Clicks;
            this._speed = Math.Max(this._speed, 1);
            this._speed = Math.Min(this._speed, 25);
        }

        protected override BitmapImage CreateImage()
        {
            void UpdateStar(Star star, Int32 speed)
            {
                // A star whose depth drops below 1 respawns at the far plane of 2000, which keeps
                // the division in DrawStar away from zero.
                star.z = star.z - speed;
                if (star.z < 1f)
                {
                    star.x = this._random.Next(-1000, 1000);
                    star.y = this._random.Next(-1000, 1000);
                    star.z = 2000f;
                }
            }

            using (var bitmapBuilder = this.CreateBitmapBuilder())
            {
                bitmapBuilder.TranslateToCenter();
                bitmapBuilder.Clear(BitmapColor.Black);

                for (var i = 0; i < this._stars.Length; i++)
                {
                    var star = this._stars[i];
                    if (star != null)
                    {
                        UpdateStar(star, this._speed);
                        DrawStar(star);
                    }
                }
                return bitmapBuilder.ToImage();

                void DrawStar(Star star)
                {
                    // The projection divides by depth: x = 500 at z = 1000 lands 30 pixels from
                    // the center, and at z = 100 it lands 300 pixels away.
                    var x = 60f * star.x / star.z;
                    var y = 60f * star.y / star.z;
                    // This works as a scale factor: 0 at z = 2000, 0.5 at z = 1000, and close to 1
                    // as the star nears the viewer.
                    var angle = (2000f - star.z) / 2000f;
                    bitmapBuilder.Translate(120, 120);
                    bitmapBuilder.Translate(x, y);
                    bitmapBuilder.Scale(angle, angle);
                    bitmapBuilder.FillCircle(0, 0, 15f, BitmapColor.White);
                    // Resetting after each star keeps its translation and scale from carrying over
                    // to the next star.
                    bitmapBuilder.ResetMatrix();
                }
            }
        }

        /// <summary>
        /// This is a mutable point that UpdateStar changes in place each frame.
        /// </summary>
        private class Star
        {
            private Single _x;
            private Single _y;
            private Single _z;

            public Single x
            {
                get => this._x;
                set => this._x = value;
            }

            public Single y
            {
                get => this._y;
                set => this._y = value;
            }

            public Single z
            {
                get => this._z;
                set => this._z = value;
            }

            public Star(Single x, Single y, Single z)
            {
                this.x = x;
                this.y = y;
                this.z = z;
            }
        }
    }
}
