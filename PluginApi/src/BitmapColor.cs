/*
 * Stores a colour as one packed 32-bit ARGB value, with alpha in the top byte and blue in the
 * bottom, and reads the channels back by shifting and masking. Colours come in through the integer
 * constructors, through FromArgb, FromRgba and FromRgb, or through the parsers for eight-digit hex
 * text and for HSL and HWB values. Every path that takes a packed value runs through the UInt32
 * constructor and its alpha rule. Equality and hashing use only the packed value, and zero is the
 * one invalid colour.
 */
using System;

using static Zalbevan.StringExtensions;

namespace Zalbevan
{
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;

    using SkiaSharp;

    [DebuggerDisplay(@"ARGB {ARGB.ToString(""X08"")}")]
    public struct BitmapColor : IEquatable<BitmapColor>
    {
        public const uint None = 0u;

        public static BitmapColor White => new BitmapColor(0xFFFFFFFF);
        public static BitmapColor Black => new BitmapColor(0xFF000000);
        public static BitmapColor Red => new BitmapColor(0xFFFF0000);
        public static BitmapColor Green => new BitmapColor(0xFF00FF00);
        public static BitmapColor Blue => new BitmapColor(0xFF0000FF);
        /// <summary>
        /// Kept as 0x00FFFFFF because the UInt32 constructor exempts exactly that value from being
        /// made opaque.
        /// </summary>
        public static BitmapColor Transparent => new BitmapColor(0x00FFFFFF);
        public static BitmapColor Invalid => new BitmapColor(0x00000000);

        public UInt32 ARGB { get; set; }
        public Int32 RGB => (Int32)this.ARGB & 0x00FFFFFF;

        public Byte A => (Byte)((this.ARGB >> 24) & 0x000000FF);
        public Byte R => (Byte)((this.ARGB >> 16) & 0x000000FF);
        public Byte G => (Byte)((this.ARGB >> 8) & 0x000000FF);
        public Byte B => (Byte)((this.ARGB >> 0) & 0x000000FF);

        public BitmapColor() : this(0x00000000) { }

        public BitmapColor(Int32 red, Int32 green, Int32 blue) : this(red, green, blue, 255) { }

        public BitmapColor(BitmapColor baseColor, Int32 alpha) : this(baseColor.R, baseColor.G, baseColor.B, alpha) { }

        /// <summary>
        /// Components are shifted without clamping, so each must be 0–255 or it spills into the
        /// neighbouring byte; unlike the packed constructor, an alpha of 0 is kept as given.
        /// </summary>
        public BitmapColor(Int32 red, Int32 green, Int32 blue, Int32 alpha)
        {
            this.ARGB = (UInt32)((alpha << 24) | (red << 16) | (green << 8) | blue);
        }

        public BitmapColor(UInt32 color)
        {
            this.ARGB = color;

            // A zero alpha with any colour but black or white is made opaque: 0x00FF0000 becomes
            // 0xFFFF0000, while 0x00000000 and 0x00FFFFFF stay unchanged.
            if (this.A == 0 && this.RGB > 0 && this.RGB != 0x00FFFFFF)
            {
                this.ARGB |= 0xFF000000;
            }
        }

        public Boolean IsValid() => IsValid(this.ARGB);
        public Boolean IsTransparent() => IsTransparent(this.ARGB);

        public override Boolean Equals(Object obj)
        {
            if (obj is BitmapColor that)
            {
                return this.Equals(that);
            }
            return false;
        }

        public Boolean Equals(BitmapColor that) => this.ARGB == that.ARGB;
        public override Int32 GetHashCode() => (Int32)this.ARGB;

        public static Boolean operator == (BitmapColor left, BitmapColor right) => left.Equals(right);
        public static Boolean operator != (BitmapColor left, BitmapColor right) => (left == right) == false;

        /// <summary>
        /// Only zero fails, so fully transparent white still counts as valid.
        /// </summary>
        public static Boolean IsValid(UInt32 color) => color > 0;

        public static UInt32 GetValidColor(UInt32 color, UInt32 defaultColor) => IsValid(color) ? color : defaultColor;

        /// <summary>
        /// Looks only at the alpha byte, whatever the colour bits.
        /// </summary>
        public static Boolean IsTransparent(UInt32 color) => (color & 0xFF000000) == 0x00000000;

        public static BitmapColor FromArgb(UInt32 argb) => new BitmapColor(argb);

        public static BitmapColor FromRgba(UInt32 rgba)
        {
            // Moves the low alpha byte to the top and shifts the colour down a byte: 0x11223344
            // gives 0x44112233; a zero alpha is then made opaque unless the colour is black or
            // white.
            var a = (rgba & 0x000000FF) << 24;
            var bgr = (rgba & 0xFFFFFF00) >> 8;
            return new BitmapColor(a | bgr);
        }

        public static BitmapColor FromRgb(UInt32 rgb) => new BitmapColor(rgb | 0xFF000000);

        /// <summary>
        /// Reads a colour as CSS and SVG write it: "#RGB", "#RGBA", "#RRGGBB", "#RRGGBBAA", the
        /// functions rgb(), rgba(), hsl(), hsla() and hwb(), or a colour name such as "white" or
        /// "transparent". Anything else, including "none" and "url(...)", fails with the Invalid
        /// colour.
        /// </summary>
        public static Boolean TryParse(String value, out BitmapColor bitmapColor)
        {
            bitmapColor = BitmapColor.Invalid;

            if (String.IsNullOrWhiteSpace(value))
            {
                return false;
            }
            value = value.Trim();

            if (value.StartsWith('#'))
            {
                return TryParseHexColor(value.Substring(1), out bitmapColor);
            }

            var openingIndex = value.IndexOf('(');
            if (openingIndex > 0 && value.EndsWith(')'))
            {
                var functionName = value.Substring(0, openingIndex).Trim();
                var arguments = value.Substring(openingIndex + 1, value.Length - openingIndex - 2);
                return TryParseColorFunction(functionName, arguments, out bitmapColor);
            }

            // The named colours are the CSS ones, which the graphics library lists by name;
            // "green" is 0xFF008000 there, not the pure green of BitmapColor.Green.
            var namedColor = typeof(SKColors).GetField(value, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase)?.GetValue(null);
            if (namedColor is SKColor color)
            {
                bitmapColor = new BitmapColor(color.Red, color.Green, color.Blue, color.Alpha);
            }
            return bitmapColor.IsValid();
        }

        /// <summary>
        /// The short forms double each digit, so "F80" reads as "FF8800"; four and eight digits
        /// carry alpha last, as in CSS.
        /// </summary>
        private static Boolean TryParseHexColor(String digits, out BitmapColor bitmapColor)
        {
            bitmapColor = BitmapColor.Invalid;

            if (digits.Length == 3 || digits.Length == 4)
            {
                digits = String.Concat(digits.Select(digit => new String(digit, 2)));
            }

            switch (digits.Length)
            {
                case 6:
                    if (!digits.TryParseHex(out UInt32 rgb))
                    {
                        return false;
                    }
                    bitmapColor = FromRgb(rgb);
                    return true;

                case 8:
                    return TryParseRgbaColor(digits, out bitmapColor);
            }

            return false;
        }

        /// <summary>
        /// Commas, spaces and the slash before alpha all separate the arguments, so
        /// "rgb(255 0 0 / 50%)" and "rgba(255, 0, 0, 0.5)" give the same colour. Alpha is a
        /// fraction or a percentage and defaults to opaque.
        /// </summary>
        private static Boolean TryParseColorFunction(String functionName, String arguments, out BitmapColor bitmapColor)
        {
            bitmapColor = BitmapColor.Invalid;

            var parts = arguments.Split(new[] { ',', ' ', '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 3 && parts.Length != 4)
            {
                return false;
            }

            var alpha = 1.0;
            if (parts.Length == 4 && !TryParseColorNumber(parts[3], 1.0, out alpha))
            {
                return false;
            }
            var a = (Byte)Math.Round(255.0 * Math.Clamp(alpha, 0.0, 1.0));

            switch (functionName.ToLowerInvariant())
            {
                case "rgb":
                case "rgba":
                    // Channels are 0-255 or percentages of 255, clamped as CSS does.
                    if (!TryParseColorNumber(parts[0], 255.0, out var red)
                        || !TryParseColorNumber(parts[1], 255.0, out var green)
                        || !TryParseColorNumber(parts[2], 255.0, out var blue))
                    {
                        return false;
                    }
                    bitmapColor = new BitmapColor(ToChannel(red), ToChannel(green), ToChannel(blue), a);
                    return true;

                case "hsl":
                case "hsla":
                    return TryParseHue(parts[0], out var hue)
                        && TryParsePercentage(parts[1], out var saturation)
                        && TryParsePercentage(parts[2], out var lightness)
                        && TryParseHslaColor(hue, saturation, lightness, a, out bitmapColor);

                case "hwb":
                    return TryParseHue(parts[0], out hue)
                        && TryParsePercentage(parts[1], out var whiteness)
                        && TryParsePercentage(parts[2], out var blackness)
                        && TryParseHwbColor(hue, whiteness, blackness, a, out bitmapColor);
            }

            return false;
        }

        /// <summary>
        /// A number is taken as it is; a percentage is that share of percentScale, so "50%" of 255
        /// gives 127.5.
        /// </summary>
        private static Boolean TryParseColorNumber(String text, Double percentScale, out Double value)
        {
            if (text.EndsWith('%'))
            {
                var isNumber = Double.TryParse(text.Substring(0, text.Length - 1), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
                value = value * percentScale / 100.0;
                return isNumber;
            }
            return Double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Saturation, lightness, whiteness and blackness are percentages, with or without the sign
        /// ("50%" and "50" both give 0.5), clamped to 0–1.
        /// </summary>
        private static Boolean TryParsePercentage(String text, out Double value)
        {
            var isNumber = Double.TryParse(text.TrimEnd('%'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
            value = Math.Clamp(value / 100.0, 0.0, 1.0);
            return isNumber;
        }

        /// <summary>
        /// Degrees, with or without "deg", brought into 0–360: -90 gives 270.
        /// </summary>
        private static Boolean TryParseHue(String text, out Double hue)
        {
            if (text.EndsWith("deg", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(0, text.Length - 3);
            }
            var isNumber = Double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out hue);
            hue %= 360.0;
            if (hue < 0.0)
            {
                hue += 360.0;
            }
            return isNumber;
        }

        private static Int32 ToChannel(Double value) => (Int32)Math.Round(Math.Clamp(value, 0.0, 255.0));

        public static Boolean TryParseArgbColor(String value, out BitmapColor bitmapColor)
        {
            bitmapColor = BitmapColor.Invalid;

            if (String.IsNullOrEmpty(value))
            {
                return false;
            }
            value = value.Trim();

            // Requires exactly eight hex digits after trimming, alpha first, so a six-digit colour
            // fails here.
            if (value.Length != 8)
            {
                return false;
            }

            if (!value.TryParseHex(out UInt32 color))
            {
                return false;
            }

            // The packed constructor applies, so "00FF0000" yields opaque red, not transparent
            // red.
            bitmapColor = new BitmapColor(color);
            return true;
        }

        public static Boolean TryParseRgbaColor(String value, out BitmapColor bitmapColor)
        {
            bitmapColor = BitmapColor.Invalid;

            if (String.IsNullOrEmpty(value))
            {
                return false;
            }
            value = value.Trim();

            if (value.Length != 8)
            {
                return false;
            }

            // Rotates the trailing alpha pair to the front so the text reads as ARGB: "11223344"
            // becomes "44112233".
            value = value.Substring(6, 2) + value.Substring(0, 6);

            if (!value.TryParseHex(out UInt32 color))
            {
                return false;
            }

            bitmapColor = new BitmapColor(color);
            return true;
        }

        /// <summary>
        /// Hue is in degrees 0–360, saturation and lightness in 0–1; on failure the result is the
        /// zero colour.
        /// </summary>
        public static Boolean TryParseHslaColor(Double h, Double s, Double l, Byte a, out BitmapColor bitmapColor)
        {
            bitmapColor = default(BitmapColor);

            if (h < 0.0 || h > 360.0 || s < 0.0 || s > 1.0 || l < 0.0 || l > 1.0)
            {
                return false;
            }

            var chroma = (1.0 - Math.Abs((2.0 * l) - 1.0)) * s;

            // https://www.w3.org/TR/css-color-4/#hsl-to-rgb
            h /= 60.0;
            // Splits the hue into six 60-degree sectors; a hue of exactly 360 gives sector 6,
            // handled like sector 0.
            var sector = (Int32)Math.Floor(h);
            // x is the second-largest component before the offset m is added; for h 120, s 1, l
            // 0.5 chroma is 1, the sector 2, x 0 and m 0, giving (0, 255, 0).
            var x = chroma * (1.0 - Math.Abs((h % 2.0) - 1.0));
            var m = l - (0.5 * chroma);

            Double red;
            Double green;
            Double blue;

            switch (sector)
            {
                case 0:
                case 6:
                    red = chroma;
                    green = x;
                    blue = 0.0;
                    break;

                case 1:
                    red = x;
                    green = chroma;
                    blue = 0.0;
                    break;

                case 2:
                    red = 0.0;
                    green = chroma;
                    blue = x;
                    break;

                case 3:
                    red = 0.0;
                    green = x;
                    blue = chroma;
                    break;

                case 4:
                    red = x;
                    green = 0.0;
                    blue = chroma;
                    break;

                case 5:
                    red = chroma;
                    green = 0.0;
                    blue = x;
                    break;

                default:
                    return false;
            }

            var r = (Byte)Math.Round(255.0 * (red + m));
            var g = (Byte)Math.Round(255.0 * (green + m));
            var b = (Byte)Math.Round(255.0 * (blue + m));

            bitmapColor = new BitmapColor(r, g, b, a);
            return true;
        }


        /// <summary>
        /// The largest channel is 1 − blackness and the smallest is whiteness; the alpha byte is
        /// kept as given.
        /// </summary>
        public static Boolean TryParseHwbColor(Double h, Double w, Double b, Byte a, out BitmapColor bitmapColor)
        {
            bitmapColor = default(BitmapColor);

            if (h < 0.0 || h > 360.0 || w < 0.0 || w > 1.0 || b < 0.0 || b > 1.0)
            {
                return false;
            }

            // Whiteness and blackness summing above 1 scale down to an achromatic gray.
            if ((w + b) > 1.0)
            {
                var sum = w + b;
                w /= sum;
                b /= sum;
            }

            var value = 1.0 - b;

            h /= 60.0;
            var sector = (Int32)Math.Floor(h);
            // Fraction through the current sector, reversed in odd sectors where the middle
            // channel falls instead of rising.
            var x = h - sector;

            if ((sector & 1) == 1)
            {
                x = 1.0 - x;
            }

            // For h 30, w 0, b 0: value 1, sector 0, x 0.5, middle 0.5, so channels round to (255,
            // 128, 0), Math.Round taking 127.5 to the even 128.
            var middle = w + (x * (value - w));

            var max = (Byte)Math.Round(255.0 * value);
            var mid = (Byte)Math.Round(255.0 * middle);
            var min = (Byte)Math.Round(255.0 * w);

            // Each sector orders max, mid and min across red, green and blue; sector 6 occurs only
            // at hue 360 and matches sector 0.
            switch (sector)
            {
                case 0:
                case 6:
                    bitmapColor = new BitmapColor(max, mid, min, a);
                    break;

                case 1:
                    bitmapColor = new BitmapColor(mid, max, min, a);
                    break;

                case 2:
                    bitmapColor = new BitmapColor(min, max, mid, a);
                    break;

                case 3:
                    bitmapColor = new BitmapColor(min, mid, max, a);
                    break;

                case 4:
                    bitmapColor = new BitmapColor(mid, min, max, a);
                    break;

                case 5:
                    bitmapColor = new BitmapColor(max, min, mid, a);
                    break;

                default:
                    return false;
            }

            return true;
        }

    }
}
