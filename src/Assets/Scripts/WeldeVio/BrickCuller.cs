using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Occlusion culling for WeldeVio maps.
/// When a cube brick is surrounded by other cube bricks on all 6 faces,
/// its mesh cannot be seen from any angle, so there's no benefit in rendering it.
/// We disable its MeshRenderers to save GPU draw calls.
///
/// - Spatial lookup is O(1) per face using a pre-built dictionary grid
/// - Debounced rebuild: waits 0.3s after last change before culling (prevents re-cull while moving)
/// - Distance-based culling: on large maps, bricks beyond max distance from the camera are hidden
/// </summary>
public class BrickCuller : MonoBehaviour
{
    /// <summary>
    /// Set by the first BrickCuller to wake; later ones remove themselves in Awake.
    /// </summary>
    public static BrickCuller instance;

    // === State ===
    private bool isDirty = false;
    private float dirtyTimer = 0f;
    private const float DIRTY_DELAY = 0.3f; // seconds after last change before rebuild+cull
    private const float CULL_DISTANCE = 200f; // hide all bricks > 200 units from camera
    private const float CULL_CHECK_INTERVAL = 0.5f; // check distance culling every ~0.5s
    private float distanceCullTimer = 0f;

    // Spatial hash: Vector3Int grid position -> last cube Brick found at that position
    private readonly Dictionary<Vector3Int, Brick> grid = new Dictionary<Vector3Int, Brick>();
    // Bricks currently hidden by culling (to restore before next rebuild)
    private readonly HashSet<int> hiddenBrickIds = new HashSet<int>();

    void Awake()
    {
        // Destroy(this) removes only the duplicate component, not its GameObject.
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(this);
        }
    }

    void OnDestroy()
    {
        // Only the active instance clears the static, so a destroyed duplicate never nulls it.
        if (instance == this)
        {
            instance = null;
        }
    }

    // === Update Loop ===

    void Update()
    {
        // Debounced rebuild
        if (isDirty)
        {
            // Each MarkDirty resets the countdown, so changes less than 0.3 s apart keep putting
            // the rebuild off.
            dirtyTimer -= Time.deltaTime;
            if (dirtyTimer <= 0f)
            {
                isDirty = false;
                RebuildAndCull();
            }
        }

        // Periodic distance-based re-culling (as camera moves through scene)
        distanceCullTimer -= Time.deltaTime;
        // The timer starts at zero, so distance culling first runs on the first frame, then every
        // 0.5 s whether or not anything changed.
        if (distanceCullTimer <= 0f)
        {
            distanceCullTimer = CULL_CHECK_INTERVAL;
            ApplyDistanceCulling();
        }
    }

    // === Public API ===

    /// <summary>Call after any editor change (move/copy/paste/delete/undo/redo).</summary>
    public void MarkDirty()
    {
        isDirty = true;
        dirtyTimer = DIRTY_DELAY;
    }

    // === Rebuild & Cull ===

    private void RebuildAndCull()
    {
        // A rebuild while no map is loaded is dropped, not retried, because isDirty is already
        // false.
        if (EditorMain.instance == null || !EditorMain.instance.MapIsLoaded) return;
        Map loadedMap = EditorMain.instance.LoadedMap;
        if (loadedMap == null) return;

        // Restore all previously hidden bricks
        RestoreAll(loadedMap);

        // Rebuild grid from scratch (positions may have changed)
        grid.Clear();
        // Hidden bricks are shown again before this loop, so a brick that is no longer covered
        // comes back even when the small-grid check below ends the rebuild early.
        foreach (Brick b in loadedMap.Bricks)
        {
            if (b == null || b.gameObject == null) continue;
            // Non-cubes and other rotations stay out of the grid, so they are never hidden and
            // never cover a neighbour.
            if (b.Shape != Brick.ShapeType.cube) continue;
            // Only handle bricks rotated 0 or 180 degrees
            if (b.Rotation != 0 && b.Rotation != 180) continue;

            Vector3Int quantPos = QuantizePosition(b);
            // When two cubes round to the same cell, the later one in Bricks replaces the earlier,
            // which is then never tested or hidden.
            grid[quantPos] = b;
        }

        // Not worth culling if map is tiny
        if (grid.Count < 10) return;

        // Apply culling
        int cullCount = 0;
        // A brick is hidden only when all six neighbours are in the grid, so bricks on the outside
        // of a build always stay visible.
        foreach (var kp in grid)
        {
            Brick b = kp.Value;
            if (IsFullyOccluded(b))
            {
                SetBrickRenderersEnabled(b, false);
                // Recorded so RestoreAll can show it again and distance culling leaves it alone.
                hiddenBrickIds.Add(b.ID);
                cullCount++;
            }
        }

        if (cullCount > 0)
        {
            Debug.Log($"[BrickCuller] Culled {cullCount} fully occluded bricks out of {grid.Count} cubes");
        }
    }

    private void RestoreAll(Map map)
    {
        if (hiddenBrickIds.Count == 0) return;
        // Bricks deleted since they were hidden are no longer in Bricks; their IDs are dropped
        // anyway by the Clear below.
        foreach (Brick b in map.Bricks)
        {
            if (b == null || b.gameObject == null) continue;
            if (hiddenBrickIds.Contains(b.ID))
            {
                SetBrickRenderersEnabled(b, true);
            }
        }
        hiddenBrickIds.Clear();
    }

    /// <summary>
    /// Check if all 6 faces of this brick are covered by cube neighbors whose cross-section
    /// covers at least 90% of this brick's size on both face axes.
    /// </summary>
    private bool IsFullyOccluded(Brick b)
    {
        // Position is treated as the center: each face's neighbour is looked for one full scale
        // away.
        Vector3 pos = b.Position;
        Vector3 scale = b.Scale;

        // Extent along each axis
        float hx = scale.x;
        float hy = scale.y;
        float hz = scale.z;

        // Check each of 6 faces:
        // Face +X
        if (!HasCoveringNeighbor(pos, scale, Vector3.right, hx)) return false;
        // Face -X
        if (!HasCoveringNeighbor(pos, scale, Vector3.left, hx)) return false;
        // Face +Z
        if (!HasCoveringNeighbor(pos, scale, Vector3.forward, hz)) return false;
        // Face -Z
        if (!HasCoveringNeighbor(pos, scale, Vector3.back, hz)) return false;
        // Face +Y
        if (!HasCoveringNeighbor(pos, scale, Vector3.up, hy)) return false;
        // Face -Y
        if (!HasCoveringNeighbor(pos, scale, Vector3.down, hy)) return false;

        return true;
    }

    /// <summary>
    /// Check if there's a neighbor cube covering the given face.
    /// Looks up the grid cell one brick-size away in the face's normal direction
    /// and compares the neighbor's cross-sectional extents with this brick's.
    /// </summary>
    private bool HasCoveringNeighbor(Vector3 pos, Vector3 scale, Vector3 dir, float faceExtent)
    {
        // Neighbor's center is offset in the face normal direction by the brick's size
        Vector3 neighborPos = pos + Vector3.Scale(dir, scale);
        // Example: pos (0,0,0), scale (2,1,2) and dir right give cell (2,0,0); a brick there
        // covers the face if its y scale is at least 0.9 and its z scale at least 1.8.
        Vector3Int quantPos = QuantizePosition(neighborPos);

        Brick neighbor;
        // A small brick's offset can round back to its own cell: it is not its own neighbor
        if (quantPos.Equals(QuantizePosition(pos)) || !grid.TryGetValue(quantPos, out neighbor)) return false;

        // Verify the neighbor's cross-section actually covers this face
        // If we're moving along X, the neighbor's Y and Z extents must cover our Y × Z area
        if (neighbor == null || neighbor.gameObject == null) return false;

        Vector3 nScale = neighbor.Scale;

        // For each direction, check the cross-sectional axes of the neighbor
        if (dir == Vector3.right || dir == Vector3.left)
        {
            // Moving along X — neighbor's Y and Z scales must cover our Y and Z
            return nScale.y >= scale.y * 0.9f && nScale.z >= scale.z * 0.9f;
        }
        else if (dir == Vector3.forward || dir == Vector3.back)
        {
            // Moving along Z — neighbor's Y and X scales must cover our Y and X
            return nScale.y >= scale.y * 0.9f && nScale.x >= scale.x * 0.9f;
        }
        else
        {
            // Moving along Y — neighbor's X and Z scales must cover our X and Z
            return (dir == Vector3.up || dir == Vector3.down) && nScale.x >= scale.x * 0.9f && nScale.z >= scale.z * 0.9f;
        }
    }

    private Vector3Int QuantizePosition(Brick b)
    {
        return QuantizePosition(b.Position);
    }

    /// <summary>
    /// Mathf.RoundToInt sends halves to the even integer: 2.5 gives 2, 3.5 gives 4. Positions less
    /// than 0.5 apart can share a cell.
    /// </summary>
    private Vector3Int QuantizePosition(Vector3 pos)
    {
        // Round to whole units to absorb tiny floating point drift from gizmo moves
        return new Vector3Int(
            Mathf.RoundToInt(pos.x),
            Mathf.RoundToInt(pos.y),
            Mathf.RoundToInt(pos.z)
        );
    }

    private void SetBrickRenderersEnabled(Brick b, bool enabled)
    {
        if (b.gameObject == null) return;
        // GetComponentsInChildren skips renderers on inactive objects, so those are not toggled.
        foreach (MeshRenderer rend in b.gameObject.GetComponentsInChildren<MeshRenderer>())
        {
            rend.enabled = enabled;
        }
    }

    // === Distance-Based Culling (large maps only) ===

    private void ApplyDistanceCulling()
    {
        // Runs on its own timer, independent of the occlusion rebuild.
        if (EditorMain.instance == null || !EditorMain.instance.MapIsLoaded) return;
        if (MapBuilder.instance == null || MapBuilder.instance.mainCam == null) return;

        Map loadedMap = EditorMain.instance.LoadedMap;
        if (loadedMap == null) return;
        // Don't distance-cull small maps: show again what was hidden while the map was large
        bool smallMap = loadedMap.Bricks.Count < 500;

        Vector3 cameraPos = MapBuilder.instance.mainCam.transform.position;
        // Comparing squared lengths avoids a square root: 200 units gives 40000.
        float cullDistSq = CULL_DISTANCE * CULL_DISTANCE;

        foreach (Brick b in loadedMap.Bricks)
        {
            if (b == null || b.gameObject == null) continue;
            // Occlusion owns these bricks; a distance pass never shows them.
            if (hiddenBrickIds.Contains(b.ID)) continue; // already hidden by occlusion

            bool shouldRender = smallMap || (b.Position - cameraPos).sqrMagnitude < cullDistSq;

            // Only toggle if state changed
            MeshRenderer rend = b.gameObject.GetComponentInChildren<MeshRenderer>();
            // The first MeshRenderer found stands for the whole brick; a brick without one is
            // never toggled here.
            if (rend != null && rend.enabled != shouldRender)
            {
                SetBrickRenderersEnabled(b, shouldRender);
            }
        }
    }
}
