/*
 * Small value types: vectors that convert to and from Unity's, a string wrapper for animator
 * parameter names, and serialisable wrappers whose arrays hold one value per level.
 */
using UnityEngine;

[System.Serializable]
public struct ZS_Vector3
{
    public static readonly ZS_Vector3 zero = new ZS_Vector3(0f, 0f, 0f);

    public float x, y, z;

    public ZS_Vector3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    /// <summary>
    /// These two conversions let ZS_Vector3 and Vector3 stand in for each other, copying all three
    /// components.
    /// </summary>
    public static implicit operator Vector3(ZS_Vector3 v) => new Vector3(v.x, v.y, v.z);
    public static implicit operator ZS_Vector3(Vector3 v) => new ZS_Vector3(v.x, v.y, v.z);
}

[System.Serializable]
public struct ZS_Vector2
{
    public float x, y;

    public ZS_Vector2(float x, float y)
    {
        this.x = x;
        this.y = y;
    }
}

public struct AnimatorVariable
{
    public readonly string Name;

    private AnimatorVariable(string name)
    {
        Name = name;
    }

    /// <summary>
    /// Lets a string be passed wherever an AnimatorVariable is expected.
    /// </summary>
    public static implicit operator AnimatorVariable(string name) => new AnimatorVariable(name);
}

[System.Serializable]
public class DatabaseValues<T>
{
    public T[] values;

    /// <summary>
    /// A level past the last entry throws an index-out-of-range exception.
    /// </summary>
    public T this[int level] => values[level];
    public int Length => values.Length;
}

[System.Serializable]
public class DatabaseValuesFloat : DatabaseValues<float>
{
}

[System.Serializable]
public class DatabaseValuesBool : DatabaseValues<bool>
{
}

[System.Serializable]
public class DatabaseValuesColour : DatabaseValues<Color>
{
}

[System.Serializable]
public class DatabaseValueInt
{
    public int value;
}

[System.Serializable]
public class DatabaseValueString
{
    public string value;

    /// <summary>
    /// A null wrapper throws here rather than giving null.
    /// </summary>
    public static implicit operator string(DatabaseValueString s) => s.value;
}

[System.Serializable]
public class BundledObject_Material
{
    public Material Object;
}

[System.Serializable]
public class UnityEventGCLess : UnityEngine.Events.UnityEvent
{
}

// Drawn as a flags field in the inspector.
public class EnumFlagAttribute : System.Attribute
{
}
