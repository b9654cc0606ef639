namespace Zalbevan;

using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

/// <summary>
/// Bitmap image in raw or encoded (PNG/JPEG/GIF/etc) format.
/// </summary>
[Serializable]
[DebuggerDisplay("{this._bytes.Length.ToString(\"N0\")} bytes, size {this.Width}x{this.Height}, vector {this.IsVectorImage}, frames {this.FrameCount}")]
public sealed partial class BitmapImage : BitmapImageBase
{
    #region Public Properties

    /// <summary>
    /// Gets the animated image frame count.
    /// </summary>
    public Int32 FrameCount
    {
        get { return this._frameCount; }
        private set { this._frameCount = value; }
    }

    /// <summary>
    /// Gets a value indicating whether the images format is supported.
    /// </summary>
    public Boolean IsSupportedFormat
    {
        get { return this._isSupportedFormat; }
        private set { this._isSupportedFormat = value; }
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Constructor.
    /// </summary>
    private BitmapImage(Byte[] bytes)
        : base(bytes)
    {
    }

    #endregion

    #region Internal Methods

    /// <summary>
    /// Updates the underlying image bytes.
    /// </summary>
    /// <param name="bytes">Bytes.</param>
    internal override void SetBytes(Byte[] bytes)
    {
        // The base constructor also routes its bytes here, so size and frame count are re-read
        // whenever bytes are replaced through this path.
        base.SetBytes(bytes);

        this.UpdateImageInfo();
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Updates image information (width, height, vector etc)
    /// </summary>
    public void UpdateImageInfo()
    {
        // Reset on each call so that readable new data clears a fallback flag left by an earlier
        // call.
        this.IsSupportedFormat = true;

        // Vector images get no size or frame count here. Width and Height keep their previous
        // values, which are -1 when never set.
        if (this.IsVectorImage)
        {
            return;
        }

        // Attempt to get valid information
        var info = BitmapImageExtensions.GetImageInfo(this);

        if (null == info)
        {
            Tracer.Warning(Strings.BitmapImageUpdateFailedLogPrefix);

            // Fall back to an embedded replacement image
            this.IsSupportedFormat = false;

            var bytes = EmbeddedResources.ReadBinaryFile(Strings.JpgExtensionUsingErrorResourcePath);
            // This must be base.SetBytes, not this.SetBytes. The override calls back into this
            // method and would loop forever if the replacement also failed to read.
            base.SetBytes(bytes);

            info = BitmapImageExtensions.GetImageInfo(this);

            // Return if information is still invalid
            if (null == info)
            {
                Tracer.Warning(Strings.JpgExtensionSupportUsingErrorResourceLogPrefix);
                // Size and frame count are left unchanged, and the instance still holds the
                // replacement bytes.
                return;
            }
        }

        this.SetSize(info.Width, info.Height);
        this.FrameCount = info.FrameCount;
    }

    /// <summary>
    /// Copies this bitmap image.
    /// </summary>
    /// <returns>Copied bitmap image.</returns>
    public BitmapImage Copy()
        => new(this.ToArray().Copy());

    /// <summary>
    /// Creates an instance of <see cref="BitmapImage"/> from <see cref="BitmapImageBase"/>.
    /// </summary>
    /// <param name="bitmapImageBase">Bitmap image base.</param>
    /// <returns>Initialized bitmap image or 'null'.</returns>
    public static BitmapImage FromImageBase(BitmapImageBase bitmapImageBase)
      => BitmapImage.TryCreateFromArray(bitmapImageBase?.ToArray(), out var bitmapImage) ? bitmapImage : null;

    /// <summary>
    /// Creates an instance of <see cref="BitmapImage"/> from an array.
    /// </summary>
    /// <param name="bytes">Image content.</param>
    /// <returns>Initialized bitmap image or 'null'.</returns>
    public static BitmapImage FromArray(Byte[] bytes)
        => BitmapImage.TryCreateFromArray(bytes, out var bitmapImage) ? bitmapImage : null;

    /// <summary>
    /// Tries to create an instance of <see cref="BitmapImage"/> from an array.
    /// </summary>
    /// <param name="bytes">Image content.</param>
    /// <param name="bitmapImage">Output bitmap image.</param>
    /// <returns>'true' if the image was successfully created otherwise 'false'.</returns>
    public static Boolean TryCreateFromArray(Byte[] bytes, out BitmapImage bitmapImage)
    {
        // A null array yields a null image, never an instance holding null bytes.
        bitmapImage = bytes is null ? null : new BitmapImage(bytes);
        return bitmapImage.IsValid();
    }

    /// <summary>
    /// Creates an instance of <see cref="BitmapImage"/> from a file.
    /// </summary>
    /// <param name="filePath">Full file path.</param>
    /// <returns>Initialized bitmap image or 'null'.</returns>
    public static BitmapImage FromFile(String filePath)
        => BitmapImage.TryCreateFromFile(filePath, out var bitmapImage) ? bitmapImage : null;

    /// <summary>
    /// Tries to create an instance of <see cref="BitmapImage"/> from a file.
    /// </summary>
    /// <param name="filePath">Full file path.</param>
    /// <param name="bitmapImage">Output bitmap image.</param>
    /// <returns>'true' if the image was successfully created otherwise 'false'.</returns>
    public static Boolean TryCreateFromFile(String filePath, out BitmapImage bitmapImage)
    {
        // Is file exists
        if (false == File.Exists(filePath))
        {
            // File.Exists returns false for null, empty or inaccessible paths, so those end here
            // without an exception.
            bitmapImage = null;
            return false;
        }

        // Check image data size
        if (IoHelpers.GetFileSize(filePath) > BitmapImage.MaxFileSize)
        {
            // The size is checked before reading, so an oversized file is never loaded into
            // memory.
            Tracer.Warning(@$"BitmapImage.FromFile: '{filePath}' exceeds maximum file size limit.");
            bitmapImage = null;
            return false;
        }

        return BitmapImage.TryCreateFromArray(IoHelpers.ReadBinaryFile(filePath), out bitmapImage);
    }

    /// <summary>
    /// Creates an instance of <see cref="BitmapImage"/> from a base64 encoded image data.
    /// </summary>
    /// <param name="base64String">Base64 encoded image data.</param>
    /// <returns>Initialized bitmap image or 'null'.</returns>
    public static BitmapImage FromBase64String(String base64String)
        => BitmapImage.TryCreateFromBase64String(base64String, out var bitmapImage) ? bitmapImage : null;

    /// <summary>
    /// Tries to create an instance of <see cref="BitmapImage"/> from a base64 encoded image data.
    /// </summary>
    /// <param name="base64String">Base64 encoded image data.</param>
    /// <param name="bitmapImage">Output bitmap image.</param>
    /// <returns>'true' if the image was successfully created otherwise 'false'.</returns>
    public static Boolean TryCreateFromBase64String(String base64String, out BitmapImage bitmapImage)
    {
        var result = false;

        try
        {
            // Convert.FromBase64String throws on null or malformed input. Both are caught below
            // and reported as false.
            result = BitmapImage.TryCreateFromArray(Convert.FromBase64String(base64String), out bitmapImage);
        }
        catch (Exception ex)
        {
            // Only the length is logged, not the content. A null string logs an empty length.
            Tracer.Error(ex, $"BitmapImage.FromBase64String: Base64 string is invalid (length {base64String?.Length}).");
            bitmapImage = null;
            result = false;
        }

        return result;
    }

    /// <summary>
    /// Creates an instance of <see cref="BitmapImage"/> from an assembly embedded file.
    /// </summary>
    /// <param name="assembly">The assembly.</param>
    /// <param name="filePath">File path inside assembly.</param>
    /// <returns>Initialized bitmap image or 'null'.</returns>
    public static BitmapImage FromResource(Assembly assembly, String filePath)
        => BitmapImage.TryCreateFromResource(assembly, filePath, out var bitmapImage) ? bitmapImage : null;

    /// <summary>
    /// Tries to create an instance of <see cref="BitmapImage"/> from an assembly embedded file.
    /// </summary>
    /// <param name="assembly">The assembly.</param>
    /// <param name="filePath">File path inside assembly.</param>
    /// <param name="bitmapImage">Output bitmap image.</param>
    /// <returns>'true' if the image was successfully created otherwise 'false'.</returns>
    public static Boolean TryCreateFromResource(Assembly assembly, String filePath, out BitmapImage bitmapImage)
    {
        var result = false;

        try
        {
            // filePath is reassigned here, so a failure after this point logs the resolved name.
            filePath = assembly.FindFile(filePath);

            result = BitmapImage.TryCreateFromArray(assembly.ReadBinaryFile(filePath), out bitmapImage);
        }
        catch (Exception ex)
        {
            Tracer.Error(ex, $"BitmapImage.FromResource: Failed to create bitmap image from '{filePath}'.");
            bitmapImage = null;
            result = false;
        }

        return result;
    }

    /// <summary>
    /// Creates an instance of <see cref="BitmapImage"/> from an SVG xml content string.
    /// </summary>
    /// <param name="xml">Svg XML content.</param>
    /// <returns>Initialized bitmap image or 'null'.</returns>
    public static BitmapImage FromSvg(String xml)
        => BitmapImage.TryCreateFromSvg(xml, out var bitmapImage) ? bitmapImage : null;

    /// <summary>
    /// Tries to create an instance of <see cref="BitmapImage"/> from an SVG xml content string.
    /// </summary>
    /// <param name="xml">Svg XML content.</param>
    /// <param name="bitmapImage">Output bitmap image.</param>
    /// <returns>'true' if the image was successfully created otherwise 'false'.</returns>
    public static Boolean TryCreateFromSvg(String xml, out BitmapImage bitmapImage)
    {
        var result = false;

        try
        {
            // Encoding.UTF8.GetBytes throws on null, which is caught below. Nothing here marks the
            // image as vector; the base constructor decides that from these bytes.
            result = BitmapImage.TryCreateFromArray(Encoding.UTF8.GetBytes(xml), out bitmapImage);
        }
        catch (Exception ex)
        {
            Tracer.Error(ex, "BitmapImage.FromSvg: Failed to create bitmap image from xml.");
            bitmapImage = null;
            result = false;
        }

        return result;
    }

    #endregion

    #region Private Fields

    /// <summary>
    /// Frame count.
    /// </summary>
    private Int32 _frameCount;

    /// <summary>
    /// Supported image format flag.
    /// </summary>
    private Boolean _isSupportedFormat = true;

    #endregion
}
