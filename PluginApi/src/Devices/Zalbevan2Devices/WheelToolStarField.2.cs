/*
 * Animated star field. A 24 ms System.Timers.Timer calls Draw between OnStart and OnStop. Each
 * CreateImage call moves every star closer by the current speed, respawns those that pass Z 1 at
 * depth 8000, and projects them around the centre. The animation therefore advances once per draw,
 * and all state lives in the stars array and speed. Encoder clicks change the speed within 1 to
 * 24.
 */
namespace Zalbevan.Devices.Zalbevan2Devices
{
    using System;
    using System.Timers;

    // Animated star field.

    public class WheelToolStarField : WheelTool
    {
        private readonly Timer starsTimer;

        private readonly Random random = new Random();

        /// <summary>
        /// Slots stay null until OnInit fills them; CreateImage skips null entries.
        /// </summary>
        private readonly WheelToolStarField.Star[] stars = new WheelToolStarField.Star[324];

        /// <summary>
        /// Starts above the encoder clamp, so the first turn resets it: 234 + 1 = 235 becomes 24.
        /// </summary>
        private Int32 speed = 234;

        private const Int32 FR = 1000;

        private const Int32 CX = 2000;

        public WheelToolStarField()
            : base("Star Field Sweep [4800] PREVIEW", "imgStarField")
        {
            this.starsTimer = new Timer(24.0);

            // The handler runs on a thread-pool thread, so Draw and the star updates happen off
            // the caller's thread.
            this.starsTimer.Elapsed += (sender, e) => this.Draw();
        }

        protected override void OnInit()
        {
            for (var i = 0; i < this.stars.Length; i += 1)
            {
                // Random.Next excludes its upper bound, so X and Y fall in -240..239 and the first
                // depths in 0..17999, deeper than the 8000 used for respawns.
                this.stars[i] = new WheelToolStarField.Star(this.random.Next(-240, +240), this.random.Next(-240, +240), this.random.Next(0, 18000));
            }
        }

        protected override void OnStart()
        {
            this.starsTimer.Start();
        }

        protected override void OnStop()
        {
            this.starsTimer.Stop();
        }

        protected override void OnEncoderEvent(DeviceEncoderEvent deviceEncoderEvent)
        {
            this.speed += deviceEncoderEvent.Clicks;

            // Clamps to 1..24, so a turn of -30 from 24 gives 1 rather than a negative speed.
            this.speed = Math.Min(this.speed, 24);
            this.speed = Math.Max(this.speed, 1);
        }

        protected override BitmapImage CreateImage()
        {
            using (var bitmapBuilder = this.CreateBitmapBuilder())
            {
                bitmapBuilder.TranslateToCenter();

                bitmapBuilder.Clear(BitmapColor.Black);

                for (var i = 0; i < this.stars.Length; i += 1)
                {
                    var star = this.stars[i];

                    if (star == null)
                    {
                        continue;
                    }

                    // At speed 24, a star respawned at 8000 takes about 334 frames to reach Z < 1.
                    star.Z -= this.speed;

                    if (star.Z < 1.0f)
                    {
                        star.X = this.random.Next(-240, +240);
                        star.Y = this.random.Next(-240, +240);
                        star.Z = 8000.0f;
                    }

                    DrawStar(star, bitmapBuilder);
                }

                return bitmapBuilder.ToImage();
            }
        }

        private static void DrawStar(Star star, BitmapBuilder bitmapBuilder)
        {
            const Single V = 240.0f;

            const Single F = 2000.0f;

            // Perspective divide: X 100 at Z 2000 gives an offset of 12, and at Z 200 it gives
            // 120, so stars spread outward as they approach.
            var offsetX = V * star.X / star.Z;
            var offsetY = V * star.Y / star.Z;
            // Scale stays 0 while Z is at least 2000, is 0.5 at Z 1000, and nears 1 as Z nears 0,
            // so far stars are drawn at zero size.
            var scale = Math.Max((F - star.Z) / F, 0.0f);

            bitmapBuilder.Translate(24, 24);
            bitmapBuilder.Translate(offsetX, offsetY);
            bitmapBuilder.Scale(scale, scale);
            bitmapBuilder.FillCircle(12, 12, 12, BitmapColor.White);
            bitmapBuilder.ResetMatrix();
        }

        private class Star
        {
            private Single x;

            private Single y;

            private Single z;

            public Single X
            {
                get => this.x;
                set => this.x = value;
            }

            public Single Y
            {
                get => this.y;
                set => this.y = value;
            }

            public Single Z
            {
                get => this.z;
                set => this.z = value;
            }

            public Star(Single x, Single y, Single z)
            {
                this.X = x;
                this.Y = y;
                this.Z = z;
            }
        }
    }
}
