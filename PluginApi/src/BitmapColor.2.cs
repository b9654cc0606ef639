namespace Zalbevan;

using System;
using System.Diagnostics;

/// <summary>
/// Describes a color using 32-bit ARGB format.
/// </summary>
[DebuggerDisplay("ARGB {ARGB.ToString(\"X08\")}")]
public struct BitmapColor : IEquatable<BitmapColor>
{
    #region Public Static Properties

    /// <summary>
    /// Returns a filled white color.
    /// </summary>
    public static BitmapColor White => new(0xffffffff);

    /// <summary>
    /// Gets a filled black color.
    /// </summary>
    public static BitmapColor Black => new(0xff000000);

    /// <summary>
    /// Gets a filled red color.
    /// </summary>
    public static BitmapColor Red => new(0xffff0000);

    /// <summary>
    /// Gets a filled green color.
    /// </summary>
    public static BitmapColor Green => new(0xff00ff00);

    /// <summary>
    /// Gets a filled blue color.
    /// </summary>
    public static BitmapColor Blue => new(0xff0000ff);

    /// <summary>
    /// Gets an invisible color (white 'alpha' zero).
    /// </summary>
    public static BitmapColor Transparent => new(0x00ffffff);

    /// <summary>
    /// Gets an invalid color.
    /// </summary>
    public static BitmapColor Invalid => new(BitmapColor.None);

    #endregion

    #region Public Constants

    /// <summary>
    /// Color value with all ARGB channels reset to zero.
    /// </summary>
    public const UInt32 None = 0x00000000;

    #endregion

    #region Public Properties

    /// <summary>
    /// Complete ARGB channel data of the color.
    /// </summary>
    public UInt32 ARGB
    {
        readonly get { return this._argb; }
        // Assigning here stores the value as given; the zero-alpha promotion done by the UInt32
        // constructor is not applied.
        set { this._argb = value; }
    }

    /// <summary>
    /// Gets the red-green-blue channel data of the color.
    /// </summary>
    public Int32 RGB => (Int32)(this.ARGB & 0x00ffffff);

    /// <summary>
    /// Alpha channel data of the color.
    /// </summary>
    public Byte A => (Byte)((this.ARGB >> 24) & 0xff);

    /// <summary>
    /// Red channel data of the color.
    /// </summary>
    public Byte R => (Byte)((this.ARGB >> 16) & 0xff);

    /// <summary>
    /// Green channel data of the color.
    /// </summary>
    public Byte G => (Byte)((this.ARGB >> 8) & 0xff);

    /// <summary>
    /// Blue channel data of the color.
    /// </summary>
    public Byte B => (Byte)((this.ARGB >> 0) & 0xff);

    #endregion

    #region Constructors

    /// <summary>
    /// Constructor.
    /// </summary>
    public BitmapColor()
        : this(BitmapColor.None)
    {
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="red">Red channel value.</param>
    /// <param name="green">Green channel value.</param>
    /// <param name="blue">Blue channel value.</param>
    public BitmapColor(Int32 red, Int32 green, Int32 blue)
        : this(red, green, blue, 0xff)
    {
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="baseColor">Base color.</param>
    /// <param name="alpha">Alpha channel value.</param>
    public BitmapColor(BitmapColor baseColor, Int32 alpha)
        : this(baseColor.R, baseColor.G, baseColor.B, alpha)
    {
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="red">Red channel value.</param>
    /// <param name="green">Green channel value.</param>
    /// <param name="blue">Blue channel value.</param>
    /// <param name="alpha">Alpha channel value.</param>
    public BitmapColor(Int32 red, Int32 green, Int32 blue, Int32 alpha)
        => this.ARGB = (UInt32)((alpha << 24) | (red << 16) | (green << 8) | blue);

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="color">Color value.</param>
    public BitmapColor(UInt32 color)
    {
        this.ARGB = color;

        // Bit 0b10 marks nonzero RGB and bit 0b01 nonzero alpha. The all-zero case 0b00 matches no
        // label, so None stays None.
        switch ((this.RGB > 0 ? 0b10 : 0b00) | (this.A > 0 ? 0b01 : 0b00))
        {
            case 0b10:
                // The color has invalid (zero) alpha channel but valid RGB values. Assume the alpha is opaque,
                // except for transparent white.
                if (this.RGB != 0x00ffffff)
                {
                    // Example: 0x00123456 becomes 0xff123456, while 0x00ffffff keeps alpha zero so
                    // Transparent keeps its value.
                    this.ARGB |= 0xff000000;
                }

                break;

            case 0b01:
                // The color has valid alpha channel but zero RGB values.
                break;

            case 0b11:
                // The color is fully valid.
                break;
        }
    }

    #endregion

    #region Private Fields

    /// <summary>
    /// Complete ARGB channel data of the color.
    /// </summary>
    private UInt32 _argb;

    #endregion

    #region Public Methods

    /// <summary>
    /// Checks if this color is valid.
    /// </summary>
    /// <returns>True if valid, otherwise false.</returns>
    public Boolean IsValid()
        => IsValid(this.ARGB);

    /// <summary>
    /// Checks if this color is transparent.
    /// </summary>
    /// <returns>True if transparent, otherwise false.</returns>
    public Boolean IsTransparent()
        => IsTransparent(this.ARGB);

    /// <summary>
    /// Checks if this bitmap color is equal to another object.
    /// </summary>
    /// <param name="obj">The other object to check with this color.</param>
    /// <returns>True if the two colors are equal, otherwise returns false.</returns>
    public override Boolean Equals(Object obj)
    {
        if (obj is BitmapColor bc)
        {
            return this.Equals(bc);
        }

        return false;
    }

    /// <summary>
    /// Checks if this bitmap color is equal to another.
    /// </summary>
    /// <param name="that">The other color to check with this color.</param>
    /// <returns>True if the two colors are equal, otherwise returns false.</returns>
    public Boolean Equals(BitmapColor that)
        => this.ARGB == that.ARGB;

    /// <summary>
    /// Gets the hash code for the object.
    /// </summary>
    /// <returns>32-bit hash code.</returns>
    public override Int32 GetHashCode() => (Int32)this.ARGB;

    /// <summary>
    /// Checks if two colors are the same.
    /// </summary>
    /// <param name="left">First color to compare against.</param>
    /// <param name="right">Second color to compare against.</param>
    /// <returns>True if the colors are equal, otherwise false.</returns>
    public static Boolean operator ==(BitmapColor left, BitmapColor right)
        => left.Equals(right);

    /// <summary>
    /// Checks if two colors are not the same.
    /// </summary>
    /// <param name="left">First color to compare against.</param>
    /// <param name="right">Second color to compare against.</param>
    /// <returns>True if the colors are not equal, otherwise false.</returns>
    public static Boolean operator !=(BitmapColor left, BitmapColor right)
        => (left == right) == false;

    /// <summary>
    /// Checks if a color is valid.
    /// </summary>
    /// <returns>True if valid, otherwise false.</returns>
    public static Boolean IsValid(UInt32 color)
        => color > BitmapColor.None;

    /// <summary>
    /// Gets the color if it is valid, otherwise the default color.
    /// </summary>
    /// <returns>The valid color or the default color.</returns>
    public static UInt32 GetValidColor(UInt32 color, UInt32 defaultColor)
        => (BitmapColor.IsValid(color) ? color : defaultColor);

    /// <summary>
    /// Checks if a color is transparent.
    /// </summary>
    /// <returns>True if transparent, otherwise false.</returns>
    public static Boolean IsTransparent(UInt32 color)
        => (color & 0xff000000) == 0;

    /// <summary>
    /// Creates a color from ARGB.
    /// </summary>
    /// <param name="argb">The color ARGB value.</param>
    /// <returns>The bitmap color.</returns>
    public static BitmapColor FromArgb(UInt32 argb)
        => new(argb);

    /// <summary>
    /// Creates a color from RGBA.
    /// </summary>
    /// <param name="rgba">The color RGBA value.</param>
    /// <returns>The bitmap color.</returns>
    public static BitmapColor FromRgba(UInt32 rgba)
    {
        // The low byte is alpha and moves to the top, so 0x11223344 becomes 0x44112233. The UInt32
        // constructor then turns zero alpha with non-white RGB opaque.
        var a = (Int32)rgba & 0xff;
        var argb = (a << 24) | ((rgba & 0xffffff00) >> 8);
        return new BitmapColor((UInt32)argb);
    }

    /// <summary>
    /// Creates a color from RGB.
    /// </summary>
    /// <param name="rgb">The color RGB value.</param>
    /// <returns>The bitmap color.</returns>
    public static BitmapColor FromRgb(UInt32 rgb)
        => new(rgb | 0xff000000);

    /// <summary>
    /// Tries to parse an argb color value expressed in hexadecimal.
    /// </summary>
    /// <param name="value">Input string value.</param>
    /// <param name="bitmapColor">Output color bitmap.</param>
    public static Boolean TryParseArgbColor(String value, out BitmapColor bitmapColor)
    {
        // Callers get Invalid (ARGB zero) on every failure path.
        bitmapColor = BitmapColor.Invalid;

        if (String.IsNullOrEmpty(value))
        {
            return false;
        }

        // Length is checked after trimming, so a '#' prefix or any other extra character gives 9
        // or more chars and fails.
        value = value.Trim();

        // ARGB hex string chars count (8)
        if (8 != value.Length)
        {
            return false;
        }

        // ARGB color
        if (!value.TryParseHex(out var color))
        {
            return false;
        }

        bitmapColor = new BitmapColor(color);
        return true;
    }

    /// <summary>
    /// Tries to parse a rgba color value expressed in hexadecimal.
    /// </summary>
    /// <param name="value">Input string value.</param>
    /// <param name="bitmapColor">Output color bitmap.</param>
    public static Boolean TryParseRgbaColor(String value, out BitmapColor bitmapColor)
    {
        bitmapColor = BitmapColor.Invalid;

        if (String.IsNullOrEmpty(value))
        {
            return false;
        }

        value = value.Trim();

        // RGBA hex string chars count (8)
        if (8 != value.Length)
        {
            return false;
        }

        // Move alpha to the front to get ARGB
        value = $"{value.Substring(6, 2)}{value.Substring(0, 6)}";

        // ARGB color
        if (!value.TryParseHex(out var color))
        {
            return false;
        }

        // Example: "11223344" arrives here as ARGB 0x44112233. As with ARGB input, zero alpha with
        // non-white RGB becomes opaque.
        bitmapColor = new BitmapColor(color);
        return true;
    }

    /// <summary>
    /// Tries to parse a hsla color.
    /// </summary>
    /// <param name="h">Hue.</param>
    /// <param name="s">Saturation.</param>
    /// <param name="l">Lightness.</param>
    /// <param name="a">Alpha.</param>
    /// <param name="bitmapColor">Output color bitmap.</param>
    public static Boolean TryParseHslaColor(Double h, Double s, Double l, Byte a, out BitmapColor bitmapColor)
    {
        // default has ARGB zero, the same value as Invalid. The range bounds below are inclusive.
        bitmapColor = default;

        if ((h < 0d) || (h > 360d) || (s < 0d) || (s > 1d) || (l < 0d) || (l > 1d))
        {
            return false;
        }

        // Chroma
        var c = (1d - Math.Abs((2d * l) - 1d)) * s;

        // Hue
        h /= 60d;

        // Hue 0..360 maps to sectors 0..6. Sector 6 occurs only for exactly 360 and is handled
        // like sector 0.
        var sector = (Int32)Math.Floor(h);

        // rest is h modulo 2, so x rises from 0 to c across even sectors and falls from c to 0
        // across odd ones.
        var rest = h % 2d;
        var x = c * (1d - Math.Abs(rest - 1d));

        // cr shifts all three channels so the largest ends at l + c/2 and the smallest at l - c/2.
        var cr = l - (0.5d * c);

        // Actual color picking
        Double
            cr1,
            cg1,
            cb1;

        switch (sector)
        {
            case 0:
            case 6:
                cr1 = c;
                cg1 = x;
                cb1 = 0d;

                break;

            case 1:
                cr1 = x;
                cg1 = c;
                cb1 = 0d;

                break;

            case 2:
                cr1 = 0d;
                cg1 = c;
                cb1 = x;

                break;

            case 3:
                cr1 = 0d;
                cg1 = x;
                cb1 = c;

                break;

            case 4:
                cr1 = x;
                cg1 = 0d;
                cb1 = c;

                break;

            case 5:
                cr1 = c;
                cg1 = 0d;
                cb1 = x;

                break;

            default:
                return false;
        }

        // Example: h 120, s 1, l 0.5 gives c 1, sector 2, x 0 and cr 0, so the result is (0, 255,
        // 0). Math.Round sends halves to the even neighbour.
        var r = (Byte)Math.Round(255d * (cr1 + cr));
        var g = (Byte)Math.Round(255d * (cg1 + cr));
        var b = (Byte)Math.Round(255d * (cb1 + cr));

        // Alpha is passed as given. The four-value constructor does not promote zero alpha to
        // opaque.
        bitmapColor = new BitmapColor(r, g, b, a);

        return true;
    }

    /// <summary>
    /// Tries to parse a hwb color.
    /// </summary>
    /// <param name="h">Hue.</param>
    /// <param name="w">Whiteness.</param>
    /// <param name="b">Blackness.</param>
    /// <param name="a">Alpha.</param>
    /// <param name="bitmapColor">Output color bitmap.</param>
    public static Boolean TryParseHwbColor(Double h, Double w, Double b, Byte a, out BitmapColor bitmapColor)
    {
        // default has ARGB zero, the same value as Invalid.
        bitmapColor = default;

        // Parameters are valid
        if ((h < 0d) || (h > 360d) || (w < 0d) || (w > 1d) || (b < 0d) || (b > 1d))
        {
            return false;
        }

        // Whiteness and blackness summing above 1 scale down to an achromatic gray.
        if ((w + b) > 1d)
        {
            var sum = w + b;
            w /= sum;
            b /= sum;
        }

        // Despite its name, black holds the largest channel value (1 - blackness). whiteByte holds
        // the smallest (the whiteness).
        var black = 1d - b;

        // Sector of hue
        h /= 60d;

        var sector = (Int32)Math.Floor(h);
        // chroma is the fraction of the way through the current sector, 0..1.
        var chroma = h - sector;

        // Hue value correction
        if ((sector & 0x01) == 0x01)
        {
            // Mirrored in odd sectors so the middle channel falls as hue rises there, the same
            // rise/fall pattern as x in the HSL method.
            chroma = 1d - chroma;
        }

        // Example: h 30, w 0, b 0 gives black 1, sector 0, chroma 0.5 and normal 0.5, so the
        // result is (255, 128, 0). 127.5 rounds to the even 128.
        var normal = w + (chroma * (black - w));

        var blackByte = (Byte)Math.Round(255d * black);
        var normalByte = (Byte)Math.Round(255d * normal);
        var whiteByte = (Byte)Math.Round(255d * w);

        // Apply hue sector offset
        switch (sector)
        {
            // Arguments are (red, green, blue). Each sector puts the largest, middle and smallest
            // values on the channels its hue range needs. Sector 6 (h exactly 360) gives chroma 0
            // and matches hue 0.
            case 0:
            case 6:
                bitmapColor = new BitmapColor(blackByte, normalByte, whiteByte, a);
                break;

            case 1:
                bitmapColor = new BitmapColor(normalByte, blackByte, whiteByte, a);
                break;

            case 2:
                bitmapColor = new BitmapColor(whiteByte, blackByte, normalByte, a);
                break;

            case 3:
                bitmapColor = new BitmapColor(whiteByte, normalByte, blackByte, a);
                break;

            case 4:
                bitmapColor = new BitmapColor(normalByte, whiteByte, blackByte, a);
                break;

            case 5:
                bitmapColor = new BitmapColor(blackByte, whiteByte, normalByte, a);
                break;

            default:
                return false;
        }

        return true;
    }

    #endregion
}
