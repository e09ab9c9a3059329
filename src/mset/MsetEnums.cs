/*
 * Enums for colour encoding, LDR/HDR labels, screen corners, quality presets and texture sizes.
 */
namespace mset
{
    public enum ColorMode
    {
        RGB8 = 0,
        RGBM8 = 1,
        RGBE8 = 2,
    }

    public enum ColorModeLabel
    {
        LDR = 0,
        HDR = 1,
    }

    public enum Corner
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
    }

    public enum Quality
    {
        ultra,
        high,
        medium,
        low,
        custom,
    }

    public enum TexSize
    {
        /// <summary>
        /// Each value is the base-2 exponent of the size, for example 2^4 = 16 and 2^10 = 1024.
        /// </summary>
        _16 = 4,
        _32 = 5,
        _64 = 6,
        _128 = 7,
        _256 = 8,
        _512 = 9,
        _1024 = 10,
    }
}
