using UnityEngine;

public static class Tools
{
    /// <summary>
    /// Bounce-out ease on 0..1: rises to 1 with three shrinking rebounds.
    /// </summary>
    public static float Bounce(float t)
    {
        const float k = 7.5625f;
        if (t < 1f / 2.75f)
        {
            return k * t * t;
        }
        if (t < 2f / 2.75f)
        {
            t -= 1.5f / 2.75f;
            return k * t * t + 0.75f;
        }
        if (t < 2.5f / 2.75f)
        {
            t -= 2.25f / 2.75f;
            return k * t * t + 0.9375f;
        }
        t -= 2.625f / 2.75f;
        return k * t * t + 0.984375f;
    }

    public static int sign(float value)
    {
        return value > 0 ? 1 : (value < 0 ? -1 : 0);
    }

    /// <summary>
    /// True when the rects overlap with some area (touching edges do not count); result is the
    /// overlap, or an empty rect.
    /// </summary>
    public static bool Intersects(Rect a, Rect b, out Rect result)
    {
        float left = Mathf.Max(a.x, b.x);
        float right = Mathf.Min(a.x + a.width, b.x + b.width);
        float bottom = Mathf.Max(a.y, b.y);
        float top = Mathf.Min(a.y + a.height, b.y + b.height);
        if (right <= left || top <= bottom)
        {
            result = new Rect(0, 0, 0, 0);
            return false;
        }
        result = new Rect(left, bottom, right - left, top - bottom);
        return true;
    }
}
