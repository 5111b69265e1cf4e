/*
 * Spawn areas add themselves to a static list while enabled, so spawning code can walk the live
 * ones. It can filter them by first wave and by whether a footprint and height fit, and read their
 * floor, area and weight. The size field holds the rectangle's x and z extents, and picked
 * positions lie uniformly inside it at the transform's height.
 */
using System.Collections.Generic;
using UnityEngine;
using Zero_SharedCSSharpCode;

// A rectangle on the ground, centred on the transform, where zombies may spawn.
public class ZS_SpawnArea : MonoBehaviour
{
    /// <summary>
    /// Disabled and destroyed areas leave this list through OnDisable.
    /// </summary>
    public static readonly List<ZS_SpawnArea> sSpawnAreas = new List<ZS_SpawnArea>();

    #region Serialize Fields
    [SerializeField] private int floorIndex;
    [SerializeField] private int firstWave;
    [SerializeField] private Vector2 size;
    [SerializeField] private float height;
    [SerializeField] private float weightMultiplier = 1f;
    #endregion

    public int FloorIndex => floorIndex;
    public bool Enabled { get; set; } = true;
    public float Area => size.x * size.y;
    public float WeightMultiplier => weightMultiplier;

    private void OnEnable() => sSpawnAreas.Add(this);

    private void OnDisable() => sSpawnAreas.Remove(this);

    public bool CanSpawn(int wave) => wave >= firstWave;

    /// <summary>
    /// The size to fit is compared with the shorter side, so a 4 × 10 area fits sizes up to 4.
    /// </summary>
    public bool CanFit(float size, float height) => size <= Mathf.Min(this.size.x, this.size.y) && height <= this.height;

    public bool IsWithin(Vector3 position)
    {
        Vector3 offset = position - transform.position;
        // Offsets are taken on world x and z, so rotating the transform does not rotate the
        // rectangle.
        return Mathf.Abs(offset.x) <= size.x / 2f && Mathf.Abs(offset.z) <= size.y / 2f;
    }

    public ZS_Vector3 GetPosition()
    {
        return transform.position + new Vector3(RandWrapper.Random(-size.x / 2f, size.x / 2f), 0f, RandWrapper.Random(-size.y / 2f, size.y / 2f));
    }
}
