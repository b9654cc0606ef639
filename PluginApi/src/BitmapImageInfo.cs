/*
 * Carries an image's width, height and frame count, which GetImageInfo reads from the codec header
 * without decoding any pixels.
 */
namespace Zalbevan
{
    using System;

    [Serializable]
    public class BitmapImageInfo
    {
        #region Properties

        public Int32 Width { get; }
        public Int32 Height { get; }
        public Int32 FrameCount { get; }

        #endregion

        #region Constructors

        public BitmapImageInfo(Int32 width, Int32 height, Int32 frameCount)
        {
            this.Width = width;
            this.Height = height;
            this.FrameCount = frameCount;
        }

        #endregion
    }
}
