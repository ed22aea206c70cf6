/*
 * Converts Unity colours between float Color, byte Color32, packed ARGB integers, rich-text colour
 * tags, HSL and HSV, and compares colours by distance. The float and byte variants route through
 * each other using Unity's implicit conversions. HSL values all run from 0 to 1, while HSV hue
 * runs from 0 to 360 degrees. Neither conversion reads alpha: HSLToColor returns alpha 1, and
 * HSVToColor takes alpha as a parameter.
 */
using UnityEngine;

/*
    Various functions to convert Colors between different representations.
 */
public static class ColorExtensions
{
    public static uint ColorToARGBUInt(this Color color)
    {
        return ColorToARGBUInt((Color32) color);
    }

    /// <summary>
    /// Alpha takes the top byte, followed by red, green and blue, so opaque red (255,0,0,255) packs
    /// to 0xFFFF0000.
    /// </summary>
    public static uint ColorToARGBUInt(this Color32 color)
    {
        return (uint) color.a << 24 | (uint) color.r << 16 | (uint) color.g << 8 | color.b;
    }

    public static Color ARGBUIntToColor(this uint value)
    {
        return ARGBUIntToColor32(value);
    }

    /// <summary>
    /// Inverse of ColorToARGBUInt: each byte is shifted back down and masked off from the others.
    /// </summary>
    public static Color32 ARGBUIntToColor32(this uint value)
    {
        return new Color32
        {
            a = (byte) ((value >> 24) & 0xFF),
            r = (byte) ((value >> 16) & 0xFF),
            g = (byte) ((value >> 8) & 0xFF),
            b = (byte) (value & 0xFF)
        };
    }

    /// <summary>
    /// X8 prints all eight hex digits and Substring(2) drops the alpha pair, leaving RRGGBB, so
    /// opaque red gives &lt;color=#FF0000&gt;. Without content only the opening tag is returned and
    /// the caller must close it.
    /// </summary>
    public static string ToColorTag(this Color color, string content = null)
    {
        string formatted = "<color=#" + color.ColorToARGBUInt().ToString("X8").Substring(2) + ">";
        if (!string.IsNullOrEmpty(content))
            formatted += content + "</color>";
        return formatted;
    }

    public static string ToColorTag(this Color32 color, string content = null)
    {
        return ToColorTag((Color) color, content);
    }

    /// <summary>
    /// Treats RGBA as a 4D point and compares the squared distance with epsilon squared, which
    /// avoids a square root. The default of 0.1 is in 0 to 1 channel units, and the test is strict.
    /// </summary>
    public static bool CloseEnough(this Color color, Color otherColor, float epsilon = 0.1f)
    {
        Vector4 vecA = new Vector4(color.r, color.g, color.b, color.a);
        Vector4 vecB = new Vector4(otherColor.r, otherColor.g, otherColor.b, otherColor.a);
        return (vecA - vecB).sqrMagnitude < epsilon * epsilon; //hoping unity stores vector magnitude squared :P
    }

    /// <summary>
    /// Channels here run from 0 to 255, so the default epsilon of 1 lets a single channel differ by
    /// one step, and the bound is inclusive.
    /// </summary>
    public static bool CloseEnough32(this Color32 color, Color32 otherColor, float epsilon = 1f)
    {
        Vector4 vecA = new Vector4(color.r, color.g, color.b, color.a);
        Vector4 vecB = new Vector4(otherColor.r, otherColor.g, otherColor.b, otherColor.a);
        return (vecA - vecB).sqrMagnitude <= epsilon * epsilon; //hoping unity stores vector magnitude squared :P
    }

    public static void ToHSL(this Color color, out float hue, out float sat, out float lum)
    {
        ColorToHSL(color, out hue, out sat, out lum);
    }

    public static void ColorToHSL(Color color, out float hue, out float sat, out float lum)
    {
        float r = color.r;
        float g = color.g;
        float b = color.b;
        float min = Mathf.Min(Mathf.Min(r, g), b);
        float max = Mathf.Max(Mathf.Max(r, g), b);
        float delta = max - min;

        hue = 0;
        sat = 0;
        lum = (max + min) * 0.5f;

        // Greys have no hue, so equal channels return hue 0 and saturation 0 with only lightness
        // set.
        if (delta <= 0.00001f)
        {
            hue = 0;
            sat = 0;
            return;
        }

        if (lum < 0.5f)
            sat = delta / (max + min);
        else
            sat = delta / (2 - max - min);

        // Each delta is that channel's distance below max, scaled into a sixth of the circle and
        // offset by a half. Their differences give the hue. For pure green (0,1,0), deltaR =
        // deltaB = 2/3 and deltaG = 1/2, so hue = 1/3 + 2/3 - 2/3 = 1/3.
        float deltaR = ((max - color.r) / 6 + delta * 0.5f) / delta;
        float deltaG = ((max - color.g) / 6 + delta * 0.5f) / delta;
        float deltaB = ((max - color.b) / 6 + delta * 0.5f) / delta;

        // if max is r
        if (max - color.r < 0.00001f)
            hue = deltaB - deltaG;
        // if max is g
        else if (max - color.g < 0.00001f)
            hue = 1.0f / 3.0f + deltaR - deltaB;
        // if max is b
        else if (max - color.b < 0.00001f)
            hue = 2.0f / 3.0f + deltaG - deltaR;

        // Red-dominant colours with more blue than green come out negative and are wrapped back
        // into 0 to 1 here.
        if (hue < 0)
            hue += 1;
        if (hue > 1)
            hue -= 1;
    }

    public static Color HSLToColor(float hue, float sat, float lum)
    {
        float r = 1.0f;
        float g = 1.0f;
        float b = 1.0f;

        // Zero saturation gives a grey of the given lightness and skips the hue maths.
        if (sat <= 0)
            return new Color(lum, lum, lum);

        float v2;
        if (lum < 0.5f)
            v2 = lum * (1.0f + sat);
        else
            v2 = (lum + sat) - (sat * lum);

        // v2 is the brightest channel level and v1 the dimmest, and each channel samples HueToRGB
        // a third of a turn apart. For red (hue 0, sat 1, lum 0.5), v2 = 1 and v1 = 0, giving r =
        // 1, g = 0, b = 0.
        float v1 = 2 * lum - v2;

        r = HueToRGB(v1, v2, hue + (1.0f / 3.0f));
        g = HueToRGB(v1, v2, hue);
        b = HueToRGB(v1, v2, hue - (1.0f / 3.0f));

        return new Color(r, g, b);
    }

    /// <summary>
    /// Wraps hue once into 0 to 1, then traces a trapezoid. The value rises from v1 to v2 over the
    /// first sixth, stays at v2 up to one half, falls back to v1 by two thirds and stays at v1
    /// beyond that.
    /// </summary>
    private static float HueToRGB(float v1, float v2, float hue)
    {
        if (hue < 0)
            hue += 1;
        if (hue > 1)
            hue -= 1;
        if (6 * hue < 1)
            return v1 + (v2 - v1) * 6 * hue;
        if (2 * hue < 1)
            return v2;
        if (3 * hue < 2)
            return v1 + (v2 - v1) * ((2.0f / 3.0f) - hue) * 6;

        return v1;
    }

    public static void ToHSV(this Color color, out float hue, out float sat, out float val)
    {
        ColorToHSV(color, out hue, out sat, out val);
    }

    /// <summary>
    ///     Hue 0 to 360
    /// </summary>
    public static void ColorToHSV(Color color, out float hue, out float sat, out float val)
    {
        float r = color.r;
        float g = color.g;
        float b = color.b;
        float min = Mathf.Min(Mathf.Min(r, g), b);
        float max = Mathf.Max(Mathf.Max(r, g), b);
        float delta = max - min;

        val = max;

        // Black has no saturation or hue, and hue -1 marks that no hue exists.
        if (!Mathf.Approximately(max, 0))
            sat = delta / max;
        else
        {
            sat = 0;
            hue = -1;
            return;
        }

        if (Mathf.Approximately(min, max))
        {
            val = max;
            sat = 0;
            hue = -1;
            return;
        }

        // Exact equality works because max is always one of the three channels. Each branch places
        // the hue in sixths around the dominant channel, so (1, 0, 0.5) gives -0.5, which is -30
        // degrees and wraps to 330.
        if (color.r == max)
            hue = (color.g - color.b) / delta;
        else if (color.g == max)
            hue = 2 + (color.b - color.r) / delta;
        else
            hue = 4 + (color.r - color.g) / delta;
        hue = hue * 60;
        if (hue < 0)
            hue += 360;
    }

    public static Color HSVToColor(float hue, float sat, float val, float alpha = 1)
    {
        // Zero saturation returns grey before hue is used, so the -1 hue that ColorToHSV gives
        // greys never reaches the sector maths.
        if (sat == 0)
            return new Color(val, val, val, alpha);

        // Splits the circle into six 60-degree sectors, where i picks the sector and f is the
        // position within it. p is the lowest channel, q falls and t rises across the sector. Hue
        // 120, sat 1, val 1 gives i = 2, f = 0, p = 0 and t = 0, which is (0, 1, 0).
        float section = hue / 60;
        int i = (int) section;
        float f = section - i;
        float p = val * (1 - sat);
        float q = val * (1 - sat * f);
        float t = val * (1 - sat * (1 - f));

        Color col = new Color(0, 0, 0, alpha);
        switch (i)
        {
            case 0:
                col.r = val;
                col.g = t;
                col.b = p;
                break;
            case 1:
                col.r = q;
                col.g = val;
                col.b = p;
                break;
            case 2:
                col.r = p;
                col.g = val;
                col.b = t;
                break;
            case 3:
                col.r = p;
                col.g = q;
                col.b = val;
                break;
            case 4:
                col.r = t;
                col.g = p;
                col.b = val;
                break;
            default:
                col.r = val;
                col.g = p;
                col.b = q;
                break;
        }
        return col;
    }
}
