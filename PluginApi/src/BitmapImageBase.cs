/*
 * Keeps an image's bytes together with its size, a vector flag fixed at construction and a hash
 * computed on first request. Derived classes replace the bytes through SetBytes, which clears the
 * cached hash, and record the size through SetSize.
 */
using System;
using System.IO;

namespace Zalbevan
{
    [Serializable]
    public abstract class BitmapImageBase : IDisposable
    {
        private Byte[]  _bytes = null;
        private UInt64  _byteArrayHash = 0;

        public Int32    Width { get; private set; } = -1;
        public Int32    Height { get; private set; } = -1;

        public Boolean  IsVectorImage { get; }

        public BitmapImageBase(Byte[] bytes)
        {
            // The vector flag is decided once here; later SetBytes calls do not update it.
            this.IsVectorImage = bytes.IsVectorImage();
            this.UpdateBytes(bytes);
        }

        /// <summary>
        /// Returns the stored array itself, so changes made through it alter the image without
        /// clearing the cached hash.
        /// </summary>
        public Byte[]   ToArray() => this._bytes;
        public Byte[]   ToArray(BitmapImageFormat imageFormat) => this._bytes.ToSkiaBitmap().ToArray(imageFormat);
        public String   ToBase64String() => this._bytes?.ToBase64String();
        public String   ToBitmapBase64String(Int32 size) => this.ToBitmapBase64String((PluginImageSize)size);

        /// <summary>
        /// Vector images are rendered at the requested size; raster bytes are returned as stored,
        /// whatever the size.
        /// </summary>
        public String   ToBitmapBase64String(PluginImageSize size) => this.IsVectorImage ? this.VectorToBitmap(size).ToBase64String() : this._bytes?.ToBase64String();
        public Stream   ToStream() => this._bytes != null ? new MemoryStream(this._bytes) : null;
        public Boolean  SaveToFile(String filePath) => this._bytes != null ? IoHelpers.WriteBinaryFile(filePath, this._bytes) : false;

        public UInt64   GetKnuthHash()
        {
            // Zero marks the hash as not yet computed, so a hash that is itself zero is recomputed
            // on every call.
            switch (this._byteArrayHash == 0)
            {
                case true:
                    if (this._bytes != null)
                    {
                        this._byteArrayHash = this._bytes.GetKnuthHash();
                    }
                    break;
            }
            return this._byteArrayHash;
        }

        private void UpdateBytes(Byte[] bytes) => this.SetBytes(bytes);

        internal virtual void SetBytes(Byte[] bytes)
        {
            this._bytes = bytes;
            // Clears the cached hash so GetKnuthHash recomputes it for the new bytes.
            this._byteArrayHash = 0;
        }

        internal void SetSize(Int32 width, Int32 height)
        {
            this.Width = width;
            this.Height = height;
        }

        private Boolean _isDisposed = false;
        protected virtual void Dispose(Boolean disposing)
        {
            // Only the first call has any effect, and the bytes are released only when disposing
            // is true.
            switch (this._isDisposed)
            {
                case false:
                    switch (disposing)
                    {
                        case true:
                            this._bytes = null;
                            break;
                    }
                    this._isDisposed = true;
                    break;
            }
        }

        public void Dispose()
        {
            this.Dispose(disposing: true);
            System.GC.SuppressFinalize(this);
        }
    }
}
