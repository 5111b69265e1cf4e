/*
 * Static helpers for logging, number mapping and transform hierarchies, none of which keep state.
 */
using UnityEngine;

public static class DebugWrapper
{
    public enum ErrorSeverity
    {
        Error,
        High
    }

    public static void LogException(string message, ErrorSeverity severity) => Debug.LogError(severity + ": " + message);
}

public static class UnityUtilities
{
    public static float CalculatePercentage(float value, float start, float end, bool clampValues = true)
    {
        // For example, value 15 between 10 and 20 gives 0.5, and 25 gives 1 when clamped but 1.5
        // when not.
        float percentage = (value - start) / (end - start);
        return clampValues ? Mathf.Clamp01(percentage) : percentage;
    }

    public static string GetFullName<T>(this T component) where T : Component
    {
        string fullName = component.name;
        // Walks up to the root, prefixing each parent's name, so Gun under Hand under Player gives
        // Player/Hand/Gun.
        for (Transform parent = component.transform.parent; parent != null; parent = parent.parent)
        {
            fullName = parent.name + "/" + fullName;
        }
        return fullName;
    }

    // Unparents the transform, keeping its world position, so its local values are world values.
    public static void EnsureWorldSpaceIsLocalSpace(this Transform transform) => transform.parent = null;
}

public static class ZS_Utilities
{
    /// <summary>
    /// Maps value into [min, max), so with 0 and 360, 370 gives 10 and -10 gives 350.
    /// </summary>
    public static float WrapNumber(float value, float min, float max) => min + Mathf.Repeat(value - min, max - min);
}
