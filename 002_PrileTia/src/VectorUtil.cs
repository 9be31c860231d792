using PrileTia.Nornelia.Domain;
using UnityEngine;

/// <summary>
///     Convert between Vector3 and Vector3D
/// </summary>
public static class VectorUtil
{
    /// <summary>
    ///     Convert from Vector3 to Vector3D
    /// </summary>
    public static Vector3D ToVector3D(this Vector3 vec)
    {
        return new Vector3D(vec.x, vec.y, vec.z);
    }

    /// <summary>
    ///     Convert from Vector3D to Vector3
    /// </summary>
    public static Vector3 FromVector3D(this Vector3D vec)
    {
        return new Vector3(vec.X, vec.Y, vec.Z);
    }
}
