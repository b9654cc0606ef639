/*
 * Renders a fixed-size rounded notice onto a SKSurface that a subclass supplies. Show stores the
 * texts and decodes the icons, and a subclass then calls OnPaint, which lays out the rectangles
 * from left to right and draws them. Every pixel measure is kept as a value at scale 1 and
 * multiplied by ScaleFactor each time it is read. After changing ScaleFactor a subclass must call
 * UpdateContainerDimensions to refresh the size, background shape and text sizes. Dispose releases
 * the surface, paints, typeface and current bitmaps.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using SkiaSharp;

    public abstract class OverlayBase : IDisposable
    {
        protected SKSurface Surface { get => this.surface; set => this.surface = value; }
        protected float Opacity => this.opacity;
        protected SKSize Size { get => this.size; set => this.size = value; }
        protected float ScaleFactor { get => this.scaleFactor; set => this.scaleFactor = value; }

        private SKSurface surface;
        private readonly float opacity;
        private SKSize size;
        private float scaleFactor;
        private readonly SKTypeface mainTypeface;
        private readonly List<Byte[]> secondaryIcons;
        private readonly SKPaint backgroundPaint;
        private readonly SKPaint iconPaint;
        private readonly SKPaint primaryTextPaint;
        private readonly SKPaint secondaryTextPaint;
        private SKRoundRect overlayRoundRect;
        private SKRect primaryIconContainerRect;
        private SKRect primaryIconRect;
        private SKRect primaryTextRect;
        private SKRect secondaryTextRect;
        private SKRect secondaryIconRect;
        /// <summary>
        /// These are layout measures at a scale factor of 1. The derived properties below multiply
        /// them by ScaleFactor on every read and truncate integer results, so at 1.5 a width of 25
        /// becomes 37.
        /// </summary>
        private readonly Int32 ContainerWidth100 = 300;
        private readonly Int32 ContainerHeight100 = 75;
        private readonly Single RoundRectRadius100 = 10.0f;
        private readonly Int32 PrimaryIconContainerRectWidth100 = 25;
        private readonly Int32 PrimaryIconRectWidth100;
        private readonly Int32 SecondaryTextRectWidth100 = 25;
        private readonly Int32 SecondaryIconRectWidth100 = 25;
        private readonly Int32 ContainerPadding100 = 6;
        private readonly Int32 PrimarySeparatorWidth100 = 6;
        private readonly Int32 SecondarySeparatorWidth100 = 6;
        private readonly Single PrimaryTextSize100 = 11.0f;
        private readonly Single SecondaryTextSize100 = 12.0f;
        private Int32 ContainerWidth => this.Scale(this.ContainerWidth100);
        private Int32 ContainerHeight =>  this.Scale(this.ContainerHeight100);
        private Single RoundRectRadius => this.Scale(this.RoundRectRadius100);


        private Int32 PrimaryIconContainerRectWidth => this.Scale(this.PrimaryIconContainerRectWidth100);
        private Int32 PrimaryIconRectWidth => this.Scale(this.PrimaryIconRectWidth100);
        private Int32 SecondaryTextRectWidth => this.Scale(this.SecondaryTextRectWidth100);
        private Int32 SecondaryIconRectWidth => this.Scale(this.SecondaryIconRectWidth100);
        private Int32 ContainerPadding => this.Scale(this.ContainerPadding100);
        private Int32 PrimarySeparatorWidth => this.Scale(this.PrimarySeparatorWidth100);
        private Int32 SecondarySeparatorWidth => this.Scale(this.SecondarySeparatorWidth100);
        private Single PrimaryTextSize => this.Scale(this.PrimaryTextSize100);
        private Single SecondaryTextSize => this.Scale(this.SecondaryTextSize100);
         
        private String primaryText;
        private String secondaryText;
        private SKBitmap primaryIcon;
        private SKBitmap secondaryIcon;
        private Boolean disposed;

        /// <summary>
        /// The font stream becomes the typeface shared by both text paints, and Show later indexes
        /// into the secondary icon list. The paint initializers read the text sizes before
        /// ScaleFactor is assigned, so the final UpdateContainerDimensions call is what gives the
        /// paints their real sizes.
        /// </summary>
        protected OverlayBase(List<Byte[]> secondaryIcons, Stream fontStream, Single scaleFactor)
        {
            this.opacity = 0.9f;
            this.mainTypeface = SKTypeface.FromStream(fontStream);
            this.secondaryIcons = secondaryIcons;
            this.backgroundPaint = new SKPaint
            {
                Color = new SKColor(0, 0, 0), IsAntialias = true, Style = SKPaintStyle.Fill
            };
            this.iconPaint = new SKPaint
            {
                IsAntialias = true, FilterQuality = SKFilterQuality.High
            };
            this.primaryTextPaint = new SKPaint
            {
                Color = new SKColor(255, 255, 255), IsAntialias = true, TextSize = this.PrimaryTextSize, Typeface = this.mainTypeface, TextAlign = SKTextAlign.Center
            };
            this.secondaryTextPaint = new SKPaint
            {
                Color = new SKColor(10, 10, 10), IsAntialias = true, TextSize = this.SecondaryTextSize, Typeface = this.mainTypeface, TextAlign = SKTextAlign.Center
            };
            this.ScaleFactor = scaleFactor;
            this.UpdateContainerDimensions();
        }

        public abstract void Hide();
        /// <summary>
        /// This only stores state and draws nothing, so a subclass must call OnPaint afterwards.
        /// Each field is reassigned before its old bitmap is disposed. Any secondary index outside
        /// the list, including the default -1, clears the secondary icon.
        /// </summary>
        public virtual void Show(String primaryText, Byte[] primaryIcon = null, String secondaryText = null, Int32 secondaryIconIndex = -1)
        {
            this.primaryText = primaryText;
            this.secondaryText = secondaryText;
            var oldPrimaryIcon = this.primaryIcon;
            this.primaryIcon = this.PreparePrimaryIcon(primaryIcon);
            oldPrimaryIcon?.Dispose();
            var oldSecondaryIcon = this.secondaryIcon;
            this.secondaryIcon = this.PrepareSecondaryIcon(secondaryIconIndex);
            oldSecondaryIcon?.Dispose();
        }

        /// <summary>
        /// Null or undecodable bytes give null. An icon whose scaled width and height are both
        /// below the slot width keeps its own size. Any other icon is stretched to a square of the
        /// slot width, and the original is disposed. At ScaleFactor 2 the slot is 50: a 20x20 icon
        /// scales to 40 and is kept, while a 30x20 icon scales to 60 and becomes 50x50.
        /// </summary>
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

            if (this.Scale(icon.Width) < this.PrimaryIconContainerRectWidth && this.Scale(icon.Height) < this.PrimaryIconContainerRectWidth)
            {
                return icon;
            }
            
            try
            {
                return icon.Resize(new SKImageInfo(this.PrimaryIconContainerRectWidth, this.PrimaryIconContainerRectWidth), SKFilterQuality.High);
            }
            finally
            {
                icon.Dispose();
            }
        }

        /// <summary>
        /// The secondary icon is always resized to a square of the scaled slot width. The finally
        /// block releases the decoded original whether or not the resize succeeds.
        /// </summary>
        private SKBitmap PrepareSecondaryIcon(Int32 index)
        {
            if (this.secondaryIcons.Count == 0 || index < 0 || index >= this.secondaryIcons.Count)
            {
                return null;
            }


            var icon = this.ConvertToSKBitmap(this.secondaryIcons[index]);
            if (icon == null)
            {
                return null;
            }

            try
            {
                return icon.Resize(new SKImageInfo(this.SecondaryIconRectWidth, this.SecondaryIconRectWidth), SKFilterQuality.High);
            }
            finally
            {
                icon.Dispose();
            }
        }

        /// <summary>
        /// The three Set calls must run in this order, because each rectangle starts at the right
        /// edge of the one before it. The subclass must assign Surface before calling this.
        /// </summary>
        protected void OnPaint()
        {
            this.SetPrimaryIconRectangle();
            this.SetPrimaryTextRectangle();
            this.SetSecondaryTextRectangle();
            using (var canvas = this.Surface.Canvas)
            {
                canvas.Clear();
                canvas.DrawRoundRect(this.overlayRoundRect, this.backgroundPaint);
                this.DrawPrimaryIcon(canvas);
                this.DrawPrimaryText(canvas);
                this.DrawSecondaryText(canvas);
            }
        }

        /// <summary>
        /// With no icon, both rectangles collapse to zero size at the padding corner, so the text
        /// starts straight after the padding and the primary separator. With an icon, it is offset
        /// inside its slot by half the free space divided by ScaleFactor. At ScaleFactor 2 (padding
        /// 12, slot 50), a 20-pixel icon gets a left edge of 12 + 15 / 2 = 19.5.
        /// </summary>
        private void SetPrimaryIconRectangle()
        {
            if (this.primaryIcon == null)
            {
                this.primaryIconContainerRect =
                    SKRect.Create(this.ContainerPadding, this.ContainerPadding, 0, 0);
                this.primaryIconRect =
                    SKRect.Create(this.primaryIconContainerRect.Left, this.primaryIconContainerRect.Top, 0, 0);
                return;
            }

            this.primaryIconContainerRect =
                SKRect.Create(this.ContainerPadding, this.ContainerPadding, this.PrimaryIconContainerRectWidth, this.PrimaryIconContainerRectWidth);
            this.primaryIconRect = SKRect.Create(
                this.primaryIconContainerRect.Left + ((this.primaryIconContainerRect.Width - this.primaryIcon.Width) / 2) / this.ScaleFactor,
                this.primaryIconContainerRect.Top + ((this.primaryIconContainerRect.Height - this.primaryIcon.Height) / 2) / this.ScaleFactor,
                this.Scale(this.primaryIcon.Width),
                this.Scale(this.primaryIcon.Height));
        }

        /// <summary>
        /// The text rectangle has the slot's height and starts one separator to the right of the
        /// icon slot.
        /// </summary>
        private void SetPrimaryTextRectangle() => this.primaryTextRect =
            SKRect.Create(this.primaryIconContainerRect.Right + this.PrimarySeparatorWidth, this.ContainerPadding, this.CalculatePrimaryTextRectWidth(), this.PrimaryIconContainerRectWidth);

        /// <summary>
        /// The secondary slot is a square placed one separator past the primary text. The icon
        /// rectangle is only recomputed when a secondary icon exists; otherwise it keeps its old
        /// value, which is then never drawn.
        /// </summary>
        private void SetSecondaryTextRectangle()
        {
            this.secondaryTextRect = SKRect.Create(
                this.primaryTextRect.Right + this.SecondarySeparatorWidth, this.ContainerPadding, this.SecondaryTextRectWidth, this.SecondaryTextRectWidth);
            if (this.secondaryIcon == null)
            {
                return;
            }

            this.secondaryIconRect = SKRect.Create(this.secondaryTextRect.Left + (this.secondaryTextRect.Width - this.secondaryIcon.Width) / 2 / this.ScaleFactor,
                this.secondaryTextRect.Top + (this.secondaryTextRect.Height - this.secondaryIcon.Height) / 2 / this.ScaleFactor,
                this.SecondaryIconRectWidth,
                this.SecondaryIconRectWidth);
        }

        private void DrawPrimaryIcon(SKCanvas canvas)
        {
            if (this.primaryIcon == null)
            {
                return;
            }
            
            canvas.DrawBitmap(this.primaryIcon, this.primaryIconRect.Left, this.primaryIconRect.Top, this.iconPaint);
        }

        /// <summary>
        /// The text is shortened to fit first, then drawn with a typeface chosen for that string.
        /// Ascent is negative, so subtracting half of it moves the baseline below the rectangle's
        /// middle and centres the glyphs vertically.
        /// </summary>
        private void DrawPrimaryText(SKCanvas canvas)
        {
            var displayPrimaryName = BreakText(this.primaryTextRect, this.primaryTextPaint, this.primaryText);
            this.UpdatePaintTypeface(this.primaryTextPaint, displayPrimaryName);
            canvas.DrawText(displayPrimaryName,
                this.primaryTextPaint.TextAlign == SKTextAlign.Center ? this.primaryTextRect.MidX : this.primaryTextRect.Left,
                this.primaryTextRect.MidY - this.primaryTextPaint.FontMetrics.Ascent / 2,
                this.primaryTextPaint);
        }

        /// <summary>
        /// Text and icon are drawn independently, so when both are given they share the same slot.
        /// </summary>
        private void DrawSecondaryText(SKCanvas canvas)
        {
            if (this.secondaryText != null)
            {
                var displaySecondaryName = BreakText(this.secondaryTextRect, this.secondaryTextPaint, this.secondaryText);
                this.UpdatePaintTypeface(this.secondaryTextPaint, displaySecondaryName);
                canvas.DrawText(displaySecondaryName,
                    this.secondaryTextPaint.TextAlign == SKTextAlign.Center ? this.secondaryTextRect.MidX : this.primaryTextRect.Left,
                    this.secondaryTextRect.MidY - this.secondaryTextPaint.FontMetrics.Ascent / 2,
                    this.secondaryTextPaint);
            }

            if (this.secondaryIcon == null)
            {
                return;
            }

            canvas.DrawBitmap(this.secondaryIcon, this.secondaryIconRect, this.iconPaint);
        }

        /// <summary>
        /// This sets the paint's typeface to whatever BitmapFonts.ResolveTypeface returns for this
        /// text and the main typeface. The paint keeps that typeface until the next draw changes
        /// it.
        /// </summary>
        private void UpdatePaintTypeface(SKPaint paint, String text) => paint.Typeface = BitmapFonts.ResolveTypeface(text, this.mainTypeface);

        /// <summary>
        /// Starts from the container width minus both paddings, the icon slot, both separators and
        /// the secondary slot. It adds back the icon slot when there is no primary icon. It adds
        /// back the secondary slot minus its separator when there is neither secondary text nor a
        /// secondary icon. At ScaleFactor 2 the width is 600 - 24 - 50 - 12 - 12 - 50 = 452; it
        /// becomes 502 without a primary icon and 540 when nothing secondary is shown either.
        /// </summary>
        private Int32 CalculatePrimaryTextRectWidth()
        {
            var containerWidth = 0;
            if (this.Size is { } s)
            {
                containerWidth = (Int32) s.Width - 2 * this.ContainerPadding - this.PrimaryIconContainerRectWidth - this.PrimarySeparatorWidth - this.SecondarySeparatorWidth - this.SecondaryTextRectWidth;
            }

            if (this.primaryIcon == null)
            {
                containerWidth += this.PrimaryIconContainerRectWidth;
            }

            if (this.secondaryIcon == null && this.secondaryText == null)
            {
                containerWidth += this.SecondaryTextRectWidth;
                containerWidth -= this.SecondarySeparatorWidth;
            }
            return containerWidth;

        }

        /// <summary>
        /// Estimates the width from the fixed parts plus 1.3 times the widest character of the
        /// primary font, not from the actual text.
        /// </summary>
        protected Int32 CalculateMaxOverlayWidth() 
            => this.ContainerPadding + 
               this.PrimaryIconContainerRectWidth + 
               this.PrimarySeparatorWidth + 
               (Int32) (this.primaryTextPaint.FontMetrics.MaxCharacterWidth * 1.3) + 
               this.SecondarySeparatorWidth + 
               this.SecondaryTextRectWidth + 
               this.ContainerPadding;

        /// <summary>
        /// Returns the text unchanged when it fits or when the rectangle has no width. Otherwise it
        /// keeps the characters that fit minus two and appends an ellipsis: if 20 characters fit,
        /// the first 18 are shown, followed by "…".
        /// </summary>
        private static String BreakText(SKRect rect, SKPaint paint, String text)
        {
            var textWidth = (Int32) paint.MeasureText(text);
            if (rect.Width > 0 && textWidth > rect.Width)
            {
                var characterCount = paint.BreakText(text, rect.Width);
                return text.Substring(0, Math.Max(0, (Int32) characterCount - 2)) + "…";
            }

            return text;
        }

        /// <summary>
        /// Returns null when BitmapImageExtensions.GetImageInfo yields no dimensions. Otherwise it
        /// decodes the bytes at those dimensions, using the platform colour type and premultiplied
        /// alpha.
        /// </summary>
        protected virtual SKBitmap ConvertToSKBitmap(Byte[] imageBytes)
        {
            using (var image = BitmapImage.FromArray(imageBytes))
            {
                var imageInfo = BitmapImageExtensions.GetImageInfo(image);
                if (imageInfo == null)
                {
                    return null;
                }
                return SKBitmap.Decode(imageBytes, new SKImageInfo(imageInfo.Width, imageInfo.Height, SKImageInfo.PlatformColorType , SKAlphaType.Premul));
            }
        }

        private Int32 Scale(Int32 value) => (Int32) (value * this.ScaleFactor);

        private Single Scale(Single value) => value * this.ScaleFactor;
        
        /// <summary>
        /// Run this again whenever ScaleFactor changes. The size, the background shape and both
        /// text sizes are fixed here, not recomputed when read.
        /// </summary>
        protected void UpdateContainerDimensions()
        {
            this.Size = new SKSize(this.ContainerWidth, this.ContainerHeight);
            this.overlayRoundRect = new SKRoundRect(SKRect.Create(this.Size.Width, this.Size.Height), this.RoundRectRadius);
            this.primaryTextPaint.TextSize = this.PrimaryTextSize;
            this.secondaryTextPaint.TextSize = this.SecondaryTextSize;
        }

        /// <summary>
        /// Skia objects are released only on the Dispose path; the finalizer path just sets the
        /// flag. Once the flag is set, further calls do nothing.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                this.Surface?.Dispose();
                this.mainTypeface?.Dispose();
                this.backgroundPaint?.Dispose();
                this.iconPaint?.Dispose();
                this.primaryTextPaint?.Dispose();
                this.secondaryTextPaint?.Dispose();
                this.overlayRoundRect?.Dispose();
                this.primaryIcon?.Dispose();
                this.secondaryIcon?.Dispose();
            }

            this.disposed = true;
        }

        ~OverlayBase()
        {
            this.Dispose(false);
        }
        
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
