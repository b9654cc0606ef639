/*
 * Holds an image's raw bytes together with its size, a vector flag and a lazily cached hash. The
 * constructor sets the vector flag and then passes the bytes through the virtual SetBytes, so a
 * derived override runs during base construction. Dispose drops the byte array, after which the
 * null-checking accessors return null or false.
 */
namespace Zalbevan
{
    using System;
    using System.IO;

    [Serializable]
    public abstract class BitmapImageBase : IDisposable
    {
        // Image bytes
        private Byte[] _bytes;

        // Image width and height
        private Int32 _width = -1;
        /// <summary>
        /// Width and height stay -1 until SetSize is called.
        /// </summary>
        private Int32 _height = -1;

        // Cached hash
        private UInt64 _hash;

        public Int32 Width { get => this._width; private set => this._width = value; }

        public Int32 Height { get => this._height; private set => this._height = value; }

        public Boolean IsVectorImage => this._isVectorImage;

        // Indicates whether the image is a vector based image (SVG)
        private readonly Boolean _isVectorImage;

        // Has this object been disposed?
        private Boolean _disposed;

        public BitmapImageBase(Byte[] bytes)
        {
            // The vector flag is set before the bytes are stored because a derived SetBytes may
            // read IsVectorImage, as BitmapImage.UpdateImageInfo does to skip size probing for
            // SVG.
            this._isVectorImage = bytes.IsVectorImage();
            this.UpdateBytes(bytes);
        }

        public Byte[] ToArray() => this._bytes;

        // Releases the image data.
        protected virtual void Dispose(Boolean disposing)
        {
            if (false == this._disposed)
            {
                if (true == disposing)
                {
                    this._bytes = null;
                }

                this._disposed = true;
            }
        }

        public Byte[] ToArray(BitmapImageFormat imageFormat) => this._bytes.ToSkiaBitmap().ToArray(imageFormat);

        public String ToBase64String() => this._bytes?.ToBase64String();

        public String ToBitmapBase64String(Int32 size) => this.ToBitmapBase64String((PluginImageSize)size);

        /// <summary>
        /// Only vector images are rendered at the requested size; raster bytes are encoded as they
        /// are, whatever the size.
        /// </summary>
        public String ToBitmapBase64String(PluginImageSize size)
            => this.IsVectorImage ? this.VectorToBitmap(size).ToBase64String() : this._bytes?.ToBase64String();

        public Stream ToStream() => null != this._bytes ? new MemoryStream(this._bytes) : null;

        public Boolean SaveToFile(String filePath)
            => this._bytes != null ? IoHelpers.WriteBinaryFile(filePath, this._bytes) : false;

        // Get cached hash code for the image data
        public UInt64 GetKnuthHash()
        {
            // Zero means "not computed", so data whose hash is zero is rehashed on every call, and
            // with null bytes the result stays zero.
            if (this._hash == 0)
            {
                if (this._bytes != null)
                {
                    this._hash = this._bytes.GetKnuthHash();
                }
            }

            return this._hash;
        }

        private void UpdateBytes(Byte[] bytes) => this.SetBytes(bytes);

        /// <summary>
        /// Clearing the hash ties the cached value to the current bytes.
        /// </summary>
        internal virtual void SetBytes(Byte[] bytes)
        {
            // Update bytes
            this._bytes = bytes;

            // Reset hash
            this._hash = 0;
        }

        internal void SetSize(Int32 width, Int32 height)
        {
            this.Width = width;
            this.Height = height;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
