/*
 * Small extensions for GameObjects, comparable values and case-insensitive ordinal string checks.
 */
using UnityEngine;
using System;

public static class ExtensionMethods
{
    //GameObject extensions
    public static T AddOrGetComponent<T>(this GameObject gameObject) where T : Component
    {
        // Returns the existing component when there is one, so a call adds at most one component.
        var result = gameObject.GetComponent<T>();
        if (result == null)
            result = gameObject.AddComponent<T>();
        return result;
    }

    public static void AddChild(this GameObject gameObject, GameObject child)
    {
        // Setting transform.parent keeps the child's world position.
        child.transform.parent = gameObject.transform;
    }

    // Math helpers
    public static T Clamp<T>(this T value, T min, T max) where T : IComparable<T>
    {
        // Expects min to be at or below max. 15.Clamp(0, 10) returns 10, and -3 returns 0.
        if (value.CompareTo(min) < 0) return min;
        else if (value.CompareTo(max) > 0) return max;
        else return value;
    }

    public static bool EqualsIgnoreCase(this string text, string other)
    {
        return text.Equals(other, System.StringComparison.OrdinalIgnoreCase);
    }

    public static bool ContainsIgnoreCase(this string text, string other)
    {
        return text.IndexOf(other, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    public static bool StartsWithIgnoreCase(this string text, string other)
    {
        return text.StartsWith(other, StringComparison.OrdinalIgnoreCase);
    }

    // The UTF-16 code units of the string in hex, e.g. "a\u0308" gives "0061 0308".
    public static string ToHexString(this string text)
    {
        return string.Join(" ", Array.ConvertAll(text.ToCharArray(), c => ((int) c).ToString("X4")));
    }
}
