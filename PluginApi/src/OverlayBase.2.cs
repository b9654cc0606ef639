namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using SkiaSharp;

    /// <summary>
    /// Base for the overlay drawing logic.
    /// The overlay is displayed on the device for a short time when a user changes the adjustment.
    /// </summary>
    public abstract class OverlayBase : IDisposable
    {
        #region Instance fields

        // Drawing surface.
        private SKSurface _surface;

        // Opacity of overlay images.
        private readonly Single _opacity;

        // Dimensions of the drawing surface [px].
        private SKSize _size;

        // Scale factor between the drawing surface size [px] and the physical button size [mm] expressed in 1/mm.
        private Single _scaleFactor;

        // Skia typeface for overlay texts.
        private readonly SKTypeface _fontTypeface;

        // Images of secondary adjustment values the plugin adds if they're different than the current value.
        private readonly List<Byte[]> _secondaryIcons;

        // Paints and colors.
        private readonly SKPaint _containerPaint;
        private readonly SKPaint _iconPaint;
        private readonly SKPaint _primaryTextPaint;
        private readonly SKPaint _secondaryTextPaint;

        // Overlay drawing rectangles.
        private SKRoundRect _containerRoundRect;
        private SKRect _primaryIconContainerRect;
        private SKRect _primaryIconRect;
        private SKRect _primaryTextRect;
        private SKRect _secondaryTextRect;
        private SKRect _secondaryIconRect;

        // Overlay drawing rectangle dimensions [mm].
        private readonly Int32 _containerWidth               = global::p.vb(299);
        /// <summary>
        /// The dimension fields below are in millimetres. They are only read through the scaled
        /// proxy properties, so they never reach drawing code unscaled.
        /// </summary>
        private readonly Int32 _containerHeight              = global::p.vb(300);
        private readonly Single _containerRoundRectRadius    = global::p.vd(10);
        private readonly Int32 _primaryIconContainerRectSize = global::p.vb(25);
        private readonly Int32 _primaryIconRectSize;
        private readonly Int32 _secondaryTextRectWidth       = global::p.vb(25);
        private readonly Int32 _secondaryIconRectSize        = global::p.vb(25);
        // Horizontal & vertical common gap between rectangles.
        private readonly Int32 _containerPadding = global::p.vb(6);

        // Separator dimensions [mm].
        private readonly Int32 _primarySeparatorWidth            = global::p.vb(6);
        private readonly Int32 _secondarySeparatorWidth          = global::p.vb(211);

        // Primary text size [mm].
        private readonly Single _primaryTextSize = global::p.vd(11);

        // Secondary text size [mm].
        private readonly Single _secondaryTextSize = global::p.vd(12);
        
        // Overlay texts.
        private String _primaryText;
        private String _secondaryText;
        
        // Prepared icon bitmaps in the same scale as the drawing surface.
        private SKBitmap _primaryIcon;
        private SKBitmap _secondaryIcon;

        // Disposal indicator.
        private Boolean _disposed;

        #endregion

        #region Instance properties

        /// <summary>
        /// Drawing surface.
        /// </summary>
        protected SKSurface Surface
        {
            // A derived class must assign this before OnPaint. This class never creates a surface,
            // yet Dispose releases whatever is assigned here.
            get => this._surface;
            set => this._surface = value;
        }

        /// <summary>
        /// Opacity of the overlay.
        /// </summary>
        protected Single Opacity => this._opacity;

        /// <summary>
        /// Dimensions of the drawing surface [px].
        /// </summary>
        protected SKSize Size
        {
            // UpdateContainerDimensions overwrites this. CalculatePrimaryTextRectWidth reads its
            // width, so a value set directly changes the text column on the next paint.
            get => this._size;
            set => this._size = value;
        }

        /// <summary>
        /// Scale factor between the drawing surface size [px] and the physical button size [mm] expressed in 1/mm.
        /// </summary>
        protected Single ScaleFactor
        {
            // Setting this alone resizes nothing. Call UpdateContainerDimensions afterwards so
            // Size, the container shape and both text sizes follow the new factor.
            get => this._scaleFactor;
            set => this._scaleFactor = value;
        }

        #endregion

        #region Proxy properties for the scaled drawing rectangle dimensions

        /// <summary>
        /// Each proxy reads ScaleFactor at access time. The Int32 variants truncate, e.g. 25 at a
        /// factor of 1.5 gives 37, not 37.5.
        /// </summary>
        private Int32 ContainerWidth              => this.Scale(this._containerWidth);
        private Int32 ContainerHeight             => this.Scale(this._containerHeight);
        private Single RoundRectRadius            => this.Scale(this._containerRoundRectRadius);
        private Int32 PrimaryIconContainerRectWidth => this.Scale(this._primaryIconContainerRectSize);
        private Int32 PrimaryIconRectWidth         => this.Scale(this._primaryIconRectSize);
        private Int32 SecondaryTextRectWidth     => this.Scale(this._secondaryTextRectWidth);
        private Int32 SecondaryIconRectWidth       => this.Scale(this._secondaryIconRectSize);
        private Int32 ContainerPadding           => this.Scale(this._containerPadding);

        #endregion

        #region Proxy properties for the scaled separator dimensions

        private Int32 PrimarySeparatorWidth => this.Scale(this._primarySeparatorWidth);
        private Int32 SecondarySeparatorWidth => this.Scale(this._secondarySeparatorWidth);

        #endregion

        #region Proxy properties for the scaled primary text size

        private Single PrimaryTextSize => this.Scale(this._primaryTextSize);

        #endregion

        #region Proxy properties for the scaled secondary text size

        private Single SecondaryTextSize => this.Scale(this._secondaryTextSize);

        #endregion

        #region Constructor & destructor

        /// <summary>
        /// Creates an object to encapsulate the logic necessary to draw an adjustment overlay.
        /// </summary>
        /// <param name="secondaryIcons">List of secondary value icons.</param>
        /// <param name="fontStream">Stream to load the font for the overlay texts.</param>
        /// <param name="scaleFactor">Scaling factor of the drawing surface size to accommodate different display DPI.</param>
        protected OverlayBase(List<Byte[]> secondaryIcons, Stream fontStream, Single scaleFactor)
        {
            this._opacity = global::p.vd(9);

            // The list is kept as passed, not copied. Later changes to it change which image an
            // index given to Show selects.
            this._secondaryIcons = secondaryIcons;

            // Both text paints share this typeface, and it is the fallback handed to
            // ResolveTypeface. It is disposed with the overlay, not per paint.
            this._fontTypeface = SKTypeface.FromStream(fontStream, 0);

            this._containerPaint = new SKPaint
            {
                Color = new SKColor(0, 0, 0),
                IsAntialias = true,
                Style = SKPaintStyle.Fill,
            };

            this._primaryTextPaint = new SKPaint
            {
                Color = new SKColor((Byte)global::p.vb(301), (Byte)global::p.vb(301), (Byte)global::p.vb(301)),
                IsAntialias = true,
                TextSize = this.PrimaryTextSize,
                Typeface = this._fontTypeface,
                TextAlign = SKTextAlign.Center,
            };

            this._secondaryTextPaint = new SKPaint
            {
                Color = new SKColor((Byte)global::p.vb(10), (Byte)global::p.vb(10), (Byte)global::p.vb(10)),
                IsAntialias = true,
                TextSize = this.SecondaryTextSize,
                Typeface = this._fontTypeface,
                TextAlign = SKTextAlign.Center,
            };

            this._iconPaint = new SKPaint
            {
                IsAntialias = true,
                FilterQuality = (SKFilterQuality)global::p.vb(2),
            };

            // This must be set before UpdateContainerDimensions. The text paints above were
            // initialised while the scale factor was still zero, and that call recomputes Size,
            // the container shape and both text sizes.
            this._scaleFactor = scaleFactor;
            this.UpdateContainerDimensions();
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~OverlayBase()
        {
            // The finalizer passes false, so managed Skia objects are left alone and the object is
            // only marked as disposed.
            this.Dispose(disposing: false);
        }

        #endregion

        #region IDispose implementation

        /// <inheritdoc />
        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Overlay drawing and HUD manipulation

        /// <summary>
        /// Hides the overlay.
        /// </summary>
        public abstract void Hide();

        /// <summary>
        /// Updates the overlay drawing state to show a temporary overlay on the physical device.
        /// </summary>
        public virtual void Show(String primaryText, Byte[] primaryIcon = default, String secondaryText = default, Int32 secondaryIconIndex = -1)
        {
            // Show only stores state. Nothing is drawn until a derived class calls OnPaint.
            this._primaryText = primaryText;
            var previousIcon = this._primaryIcon;
            this._primaryIcon = this.PreparePrimaryIcon(primaryIcon);
            // The old bitmap is disposed only after its replacement is assigned. If preparing
            // throws, the previous icon stays in the field and is not disposed.
            previousIcon?.Dispose();
            this._secondaryText = secondaryText;
            var previousSecondaryIcon = this._secondaryIcon;
            // The default of -1, or any index outside the list, yields no secondary icon instead
            // of throwing.
            this._secondaryIcon = this.PrepareSecondaryIcon(secondaryIconIndex);
            previousSecondaryIcon?.Dispose();

        }

        /// <summary>
        /// Converts an icon image to a scaled icon bitmap if necessary.
        /// </summary>
        /// <param name="imageBytes">Adjustment icon image data.</param>
        private SKBitmap PreparePrimaryIcon(Byte[] imageBytes)
        {
            if (imageBytes == null)
            {
                return null;
            }

            var icon = this.ConvertToSKBitmap(imageBytes);
            if (icon == null)
            {
                return null;
            }

            // Only icons whose scaled width or height reaches the container are resized, and the
            // result is always square, so aspect ratio is not kept. Smaller icons keep their own
            // pixel size.
            if (this.Scale(icon.Width) >= this.PrimaryIconContainerRectWidth
                || this.Scale(icon.Height) >= this.PrimaryIconContainerRectWidth)
            {
                try
                {
                    return icon.Resize(
                        new SKImageInfo(this.PrimaryIconContainerRectWidth, this.PrimaryIconContainerRectWidth),
                        (SKFilterQuality)global::p.vb(2));
                }
                finally
                {
                    // Resize produces a new bitmap, so the decoded source is released whether
                    // resizing succeeds or throws.
                    icon.Dispose();
                }
            }

            return icon;
        }

        /// <summary>
        /// Converts an icon image to a scaled icon bitmap if necessary.
        /// </summary>
        /// <param name="index">Secondary icon index within _secondaryIcons.</param>
        private SKBitmap PrepareSecondaryIcon(Int32 index)
        {
            // No secondary icon.
            if (this._secondaryIcons.Count == 0 || index < 0 || index >= this._secondaryIcons.Count)
            {
                return null;
            }

            var icon = this.ConvertToSKBitmap(this._secondaryIcons[index]);
            if (icon == null)
            {
                return null;
            }

            try
            {
                // Secondary icons are always resized to the secondary square, whatever their
                // source size.
                return icon.Resize(
                    new SKImageInfo(this.SecondaryIconRectWidth, this.SecondaryIconRectWidth),
                    (SKFilterQuality)global::p.vb(2));
            }
            finally
            {
                icon.Dispose();
            }
        }

        protected void OnPaint()
        {
            // Order matters: the primary text rectangle starts at the icon container's Right edge,
            // and the secondary rectangle starts at the primary text's Right edge.
            this.SetPrimaryIconRectangle();
            this.SetPrimaryTextRectangle();
            this.SetSecondaryTextRectangle();

            // This dereferences the surface without a check, so Surface must be assigned before
            // painting.
            using (var canvas = this._surface.Canvas)
            {
                // Clear() with no color clears to transparent, so the area outside the rounded
                // corners stays empty.
                canvas.Clear();
                canvas.DrawRoundRect(this._containerRoundRect, this._containerPaint);
                this.DrawPrimaryIcon(canvas);
                this.DrawPrimaryText(canvas);
                this.DrawSecondaryText(canvas);
            }
        }

        /// <summary>
        /// Calculates a primary icon rectangle.
        /// </summary>
        private void SetPrimaryIconRectangle()
        {
            if (this._primaryIcon == null)
            {
                // Without an icon, a placeholder rectangle at the padding corner still gives the
                // primary text rectangle a defined origin.
                this._primaryIconContainerRect = SKRect.Create(this.ContainerPadding, this.ContainerPadding, global::p.vd(3), global::p.vd(3));
                this._primaryIconRect = SKRect.Create(this._primaryIconContainerRect.Left, this._primaryIconContainerRect.Top, global::p.vd(3), global::p.vd(3));
                return;
            }

            this._primaryIconContainerRect = SKRect.Create(
                this.ContainerPadding,
                this.ContainerPadding,
                this.PrimaryIconContainerRectWidth,
                this.PrimaryIconContainerRectWidth);

            // DrawPrimaryIcon uses only Left and Top of this rectangle; the bitmap is drawn at its
            // own pixel size.
            this._primaryIconRect = SKRect.Create(
                this._primaryIconContainerRect.Left + (this._primaryIconContainerRect.Width - this._primaryIcon.Width) / global::p.vd(0) / this.ScaleFactor,
                this._primaryIconContainerRect.Top + (this._primaryIconContainerRect.Height - this._primaryIcon.Height) / global::p.vd(0) / this.ScaleFactor,
                this.Scale(this._primaryIcon.Width),
                this.Scale(this._primaryIcon.Height));
        }

        /// <summary>
        /// Calculates a primary text area rectangle.
        /// </summary>
        private void SetPrimaryTextRectangle()
        {
            // Height matches the icon container, so text is centred on the same band as the icon.
            this._primaryTextRect = SKRect.Create(
                this._primaryIconContainerRect.Right + this.PrimarySeparatorWidth,
                this.ContainerPadding,
                this.CalculatePrimaryTextRectWidth(),
                this.PrimaryIconContainerRectWidth);
        }

        /// <summary>
        /// Calculates a secondary text rectangle.
        /// </summary>
        private void SetSecondaryTextRectangle()
        {
            this._secondaryTextRect = SKRect.Create(
                this._primaryTextRect.Right + this.SecondarySeparatorWidth,
                this.ContainerPadding,
                this.SecondaryTextRectWidth,
                this.SecondaryTextRectWidth);
            

            // The icon rectangle is refreshed only when an icon exists. A stale value is never
            // drawn, because DrawSecondaryText checks the icon first.
            if (this._secondaryIcon != null)
            {
                this._secondaryIconRect = SKRect.Create(
                    this._secondaryTextRect.Left + (this._secondaryTextRect.Width - this._secondaryIcon.Width) / global::p.vd(0) / this.ScaleFactor,
                    this._secondaryTextRect.Top + (this._secondaryTextRect.Height - this._secondaryIcon.Height) / global::p.vd(0) / this.ScaleFactor,
                    this.SecondaryIconRectWidth,
                    this.SecondaryIconRectWidth);
            }
        }

        /// <summary>
        /// Draws a primary icon.
        /// </summary>
        private void DrawPrimaryIcon(SKCanvas canvas)
        {
            if (this._primaryIcon != null)
            {
                canvas.DrawBitmap(this._primaryIcon, this._primaryIconRect.Left, this._primaryIconRect.Top, this._iconPaint);
            }
        }

        /// <summary>
        /// Draws a primary text.
        /// </summary>
        private void DrawPrimaryText(SKCanvas canvas)
        {
            var text = BreakText(this._primaryTextRect, this._primaryTextPaint, this._primaryText);
            // The typeface is resolved per drawn string, so the paint keeps whatever
            // ResolveTypeface returned for the last text.
            this.UpdatePaintTypeface(this._primaryTextPaint, text);
            // FontMetrics.Ascent is negative in Skia, so subtracting part of it moves the baseline
            // below the rectangle's middle.
            canvas.DrawText(
                text: text,
                x: this._primaryTextPaint.TextAlign == SKTextAlign.Center ? this._primaryTextRect.MidX : this._primaryTextRect.Left,
                y: this._primaryTextRect.MidY - this._primaryTextPaint.FontMetrics.Ascent / global::p.vd(0), // Vertically center.
                paint: this._primaryTextPaint);
        }

        /// <summary>
        /// Draws both a secondary text and a secondary icon.
        /// </summary>
        private void DrawSecondaryText(SKCanvas canvas)
        {
            // A null secondary text draws nothing, while an empty string still goes through
            // measuring and drawing.
            if (this._secondaryText != null)
            {
                var text = BreakText(this._secondaryTextRect, this._secondaryTextPaint, this._secondaryText);
                this.UpdatePaintTypeface(this._secondaryTextPaint, text);
                canvas.DrawText(
                    text: text,
                x: this._secondaryTextPaint.TextAlign == SKTextAlign.Center ? this._secondaryTextRect.MidX : this._primaryTextRect.Left,
                y: this._secondaryTextRect.MidY - this._secondaryTextPaint.FontMetrics.Ascent / global::p.vd(0), // Vertically center.
                    paint: this._secondaryTextPaint);
            }

            if (this._secondaryIcon != null)
            {
                // Unlike the primary icon, the secondary bitmap is stretched into its rectangle.
                canvas.DrawBitmap(this._secondaryIcon, this._secondaryIconRect, this._iconPaint);
            }
        }

        private void UpdatePaintTypeface(SKPaint paint, String value)
        {
            paint.Typeface = BitmapFonts.ResolveTypeface(value, this._fontTypeface);
        }

        private Int32 CalculatePrimaryTextRectWidth()
        {
            Int32 rectWidth;
            var scaledSize = this.Size;
            // This starts from the full surface width minus every column. The checks below give
            // space back for parts that are absent.
            rectWidth = (Int32)scaledSize.Width - global::p.vb(1) * this.ContainerPadding - this.PrimaryIconContainerRectWidth - this.PrimarySeparatorWidth -
                                 this.SecondarySeparatorWidth - this.SecondaryTextRectWidth;

            if (this._primaryIcon == null)
            {
                // Even without an icon, the text still starts after the placeholder's Right edge
                // plus the primary separator.
                rectWidth += this.PrimaryIconContainerRectWidth;
            }

            // Only when both the secondary icon and the secondary text are absent is the secondary
            // column given to the primary text; an icon alone keeps it.
            if (this._secondaryIcon == null && this._secondaryText == null)
            {
                rectWidth += this.SecondaryTextRectWidth;
                rectWidth -= this.SecondarySeparatorWidth;
            }

            return rectWidth;
        }

        protected Int32 CalculateMaxOverlayWidth()
        {
            // The text column is estimated from the widest glyph times a fixed factor. It depends
            // on the current TextSize, so call it after UpdateContainerDimensions.
            return this.ContainerPadding + this.PrimaryIconContainerRectWidth
                                             + this.PrimarySeparatorWidth
                                             + (Int32)(this._primaryTextPaint.FontMetrics.MaxCharacterWidth * global::p.vd(13))
                                             + this.SecondarySeparatorWidth
                                             + this.SecondaryTextRectWidth
                                             + this.ContainerPadding;
        }

        /// <summary>
        /// Shortens the text to fit into the target rectangle.
        /// </summary>
        /// <param name="targetRect">Target rect sets the maximum text dimensions.</param>
        /// <param name="paint">Paint defines the font, its size...</param>
        /// <param name="text">Text to shorten.</param>
        /// <returns>Text shortened to fit into the rectangle.</returns>
        private static String BreakText(SKRect targetRect, SKPaint paint, String text)
        {
            // The measurement is truncated, so text measuring 120.7 px counts as fitting a 120 px
            // rectangle.
            var measuredTextWidth = (Int32)paint.MeasureText(text);
            // The negated comparison also returns the text unchanged when the width is NaN.
            if (!(targetRect.Width > global::p.vd(3)) || measuredTextWidth <= targetRect.Width)
            {
                return text;
            }

            var overflow = paint.BreakText(text, targetRect.Width);
            // The cut point is the count paint.BreakText fits into the width, minus a few more
            // characters, and then a fixed suffix is appended.
            return text.Substring(0, Math.Max(0, (Int32)overflow - global::p.vb(2))) + global::o.ux(12435);
        }

        /// <summary>
        /// Gets image information from image bytes and converts the image to SKBitmap.
        /// </summary>
        protected virtual SKBitmap ConvertToSKBitmap(Byte[] imageBytes)
        {
            // This image is used only to read dimensions and is disposed when the method returns.
            using var originalImage = BitmapImage.FromArray(imageBytes);
            var originalImageInfo = originalImage.GetImageInfo();
            // This returns null when no image info is available. Otherwise the bytes are decoded
            // at the original size using the platform color type.
            return originalImageInfo != null
                ? SKBitmap.Decode(imageBytes, new SKImageInfo(originalImageInfo.Width, originalImageInfo.Height, SKImageInfo.PlatformColorType, (SKAlphaType)global::p.vb(2)))
                : null;
        }

        /// <summary>
        /// Scales integer values.
        /// </summary>
        /// <param name="a">Value to scale.</param>
        /// <returns>Scaled value.</returns>
        private Int32 Scale(Int32 a)
        {
            // The cast truncates toward zero, e.g. 7 at a factor of 1.5 gives 10.
            return (Int32)(a * this.ScaleFactor);
        }

        /// <summary>
        /// Scales single-precision floating-point values.
        /// </summary>
        /// <param name="a">Value to scale.</param>
        /// <returns>Scaled value</returns>
        private Single Scale(Single a)
        {
            return a * this.ScaleFactor;
        }

        protected void UpdateContainerDimensions()
        {
            // Size comes from the scaled container constants, not from the surface.
            this.Size = new SKSize(this.ContainerWidth, this.ContainerHeight);
            this._containerRoundRect = new SKRoundRect(SKRect.Create(this.Size.Width, this.Size.Height), this.RoundRectRadius);
            this._primaryTextPaint.TextSize = this.PrimaryTextSize;
            this._secondaryTextPaint.TextSize = this.SecondaryTextSize;
        }

        #endregion

        #region Resource management

        /// <summary>
        /// Disposes resources.
        /// </summary>
        /// <param name="disposing">Indicates whether the method was invoked from the IDispose.Dispose or from the finalizer.</param>
        protected virtual void Dispose(Boolean disposing)
        {
            // Repeated calls, including the finalizer after an explicit Dispose, do nothing.
            if (this._disposed)
            {
                return;
            }

            // Skia objects are released only on an explicit Dispose; the finalizer path only sets
            // the flag.
            if (disposing)
            {
                var surface = this.Surface;
                if (surface != null)
                {
                    surface.Dispose();
                }

                this._fontTypeface?.Dispose();
                this._containerPaint?.Dispose();
                this._iconPaint?.Dispose();
                this._primaryTextPaint?.Dispose();
                this._secondaryTextPaint?.Dispose();
                this._containerRoundRect?.Dispose();
                this._primaryIcon?.Dispose();
                this._secondaryIcon?.Dispose();
            }

            this._disposed = true;
        }

        #endregion
    }
}
