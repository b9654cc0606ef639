/*
 * Holds one decoded animation frame as encoded bytes, plus its frame index and the duration that
 * the codec reports for it.
 */
namespace Zalbevan
{
    using System;

    [Serializable]
    public sealed class BitmapImageFrame : BitmapImageBase
    {
        #region Properties

        public Int32 Index { get; }
        public Int32 Duration { get; }
        #endregion

        public BitmapImageFrame(Int32 index, Int32 duration, Byte[] bytes, Int32 width, Int32 height) : base(bytes)
        {
            this.Index = index;
            // The size comes from the caller, not from the bytes.
            this.SetSize(width, height);
            this.Duration = duration;
        }
    } 
}
