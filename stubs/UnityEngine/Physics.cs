// Stand-in of Unity's physics queries and terrain: box colliders (axis-aligned after rotation), terrain
// colliders on the heightmap, Physics.Raycast / OverlapSphere, TerrainData with heights and alphamaps.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger;
        internal abstract void Bounds(out Vector3 min, out Vector3 max);
        /// <summary>
        /// A rotated BoxCollider is hit on the axis-aligned box that encloses it (from Bounds), so
        /// rays can hit near its corners where Unity, which tests the oriented box itself, would
        /// miss.
        /// </summary>
        internal virtual bool Raycast(Ray ray, float maxDistance, out float distance) => Physics.RayBox(ray, this, maxDistance, out distance);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override void Bounds(out Vector3 min, out Vector3 max)
        {
            Quaternion r = transform.rotation;
            Vector3 s = transform.lossyScale;
            Vector3 half = Vector3.Scale(size, s) / 2f;
            Vector3 c = transform.position + r * Vector3.Scale(center, s);
            Vector3 ax = r * Vector3.right, ay = r * Vector3.up, az = r * Vector3.forward;
            Vector3 ext = new Vector3(
                Math.Abs(ax.x) * half.x + Math.Abs(ay.x) * half.y + Math.Abs(az.x) * half.z,
                Math.Abs(ax.y) * half.x + Math.Abs(ay.y) * half.y + Math.Abs(az.y) * half.z,
                Math.Abs(ax.z) * half.x + Math.Abs(ay.z) * half.y + Math.Abs(az.z) * half.z);
            min = c - ext;
            max = c + ext;
        }
    }

    public class TerrainCollider : Collider
    {
        public TerrainData terrainData;

        internal override void Bounds(out Vector3 min, out Vector3 max)
        {
            min = transform.position;
            max = transform.position + terrainData.size;
        }

        /// <summary>Marches along the ray to the first point under the heightmap, then refines it.</summary>
        internal override bool Raycast(Ray ray, float maxDistance, out float distance)
        {
            distance = 0;
            if (terrainData == null || !Physics.RayBox(ray, this, maxDistance, out float enter)) return false;
            float cell = terrainData.size.x / (terrainData.heightmapResolution - 1);
            float step = cell / 2f;
            float prev = enter;
            for (float t = enter; t <= maxDistance; t += step)
            {
                Vector3 p = ray.GetPoint(t) - transform.position;
                if (p.x < 0 || p.z < 0 || p.x > terrainData.size.x || p.z > terrainData.size.z) { if (t > enter) return false; continue; }
                if (p.y <= terrainData.HeightAt(p.x, p.z))
                {
                    float lo = prev, hi = t;
                    for (int i = 0; i < 12; i++)
                    {
                        float mid = (lo + hi) / 2f;
                        Vector3 q = ray.GetPoint(mid) - transform.position;
                        if (q.y <= terrainData.HeightAt(q.x, q.z)) hi = mid; else lo = mid;
                    }
                    distance = hi;
                    return true;
                }
                prev = t;
            }
            return false;
        }
    }

    public static class Physics
    {
        private static IEnumerable<Collider> Colliders()
        {
            foreach (Component c in Engine.components.ToArray())
            {
                if (c is Collider col && !col.destroyed && col.enabled && col.gameObject.activeInHierarchy) yield return col;
            }
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance) =>
            Raycast(new Ray(origin, direction), out hit, maxDistance);

        /// <summary>
        /// A collider whose bounds already contain the ray origin is hit at distance 0 here (RayBox
        /// starts at tMin 0), while Unity's Physics.Raycast does not report colliders that the ray
        /// starts inside.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
        {
            hit = new RaycastHit { distance = float.MaxValue };
            foreach (Collider c in Colliders())
            {
                // A near tie (a coplanar face, such as terrain on the baseplate) goes to the collider made later.
                if (c.Raycast(ray, maxDistance, out float d) && d <= hit.distance + 1e-3f)
                {
                    hit = new RaycastHit { distance = d, point = ray.GetPoint(d), collider = c };
                }
            }
            return hit.collider != null;
        }

        public static Collider[] OverlapSphere(Vector3 center, float radius)
        {
            List<Collider> found = new List<Collider>();
            foreach (Collider c in Colliders())
            {
                // Every collider is tested by its axis-aligned bounds, not its real shape as in
                // Unity, so the corners of a rotated box or the empty space above a terrain still
                // count as overlapping.
                c.Bounds(out Vector3 min, out Vector3 max);
                Vector3 closest = Vector3.Min(Vector3.Max(center, min), max);
                if ((closest - center).sqrMagnitude <= radius * radius) found.Add(c);
            }
            return found.ToArray();
        }

        /// <summary>Slab test of the ray against the collider's world bounds; a ray starting inside hits at 0.</summary>
        internal static bool RayBox(Ray ray, Collider c, float maxDistance, out float distance)
        {
            c.Bounds(out Vector3 min, out Vector3 max);
            float tMin = 0f, tMax = maxDistance;
            for (int i = 0; i < 3; i++)
            {
                float o = ray.origin[i], d = ray.direction[i];
                if (Math.Abs(d) < 1e-8f)
                {
                    if (o < min[i] || o > max[i]) { distance = 0; return false; }
                    continue;
                }
                float t1 = (min[i] - o) / d, t2 = (max[i] - o) / d;
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                tMin = Math.Max(tMin, t1);
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax) { distance = 0; return false; }
            }
            distance = tMin;
            return true;
        }
    }

    public class TerrainLayer : Object
    {
        public Texture2D diffuseTexture;
        public Vector2 tileSize;
    }

    public class TerrainData : Object
    {
        private float[,] heights = new float[33, 33];
        private float[,,] alphamaps;
        private TerrainLayer[] layers = new TerrainLayer[0];
        public Vector3 size = new Vector3(1000, 600, 1000);
        public int alphamapResolution = 512;

        public int heightmapResolution
        {
            get => heights.GetLength(0);
            // Any value is taken as given and all heights are reset to zero, unlike Unity, which
            // rounds the resolution down to a power of two plus one and clamps it to 33..4097.
            set => heights = new float[value, value];
        }

        public int alphamapWidth => alphamapResolution;
        public int alphamapHeight => alphamapResolution;

        public TerrainLayer[] terrainLayers
        {
            get => layers;
            set
            {
                layers = value;
                alphamaps = new float[alphamapResolution, alphamapResolution, value.Length];
            }
        }

        /// <summary>Heights in 0..1, indexed [y, x] as Unity returns them.</summary>
        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            float[,] result = new float[height, width];
            for (int y = 0; y < height; y++) for (int x = 0; x < width; x++) result[y, x] = heights[yBase + y, xBase + x];
            return result;
        }

        public void SetHeights(int xBase, int yBase, float[,] values)
        {
            for (int y = 0; y < values.GetLength(0); y++)
                for (int x = 0; x < values.GetLength(1); x++) heights[yBase + y, xBase + x] = Mathf.Clamp01(values[y, x]);
        }

        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            float[,,] result = new float[height, width, layers.Length];
            for (int j = 0; j < height; j++)
                for (int i = 0; i < width; i++)
                    for (int l = 0; l < layers.Length; l++) result[j, i, l] = alphamaps[y + j, x + i, l];
            return result;
        }

        public void SetAlphamaps(int x, int y, float[,,] map)
        {
            for (int j = 0; j < map.GetLength(0); j++)
                for (int i = 0; i < map.GetLength(1); i++)
                    for (int l = 0; l < map.GetLength(2); l++) alphamaps[y + j, x + i, l] = map[j, i, l];
        }

        /// <summary>World height at a local x, z (bilinear between heightmap samples).</summary>
        internal float HeightAt(float x, float z)
        {
            int res = heightmapResolution;
            float fx = Mathf.Clamp(x / size.x * (res - 1), 0, res - 1), fz = Mathf.Clamp(z / size.z * (res - 1), 0, res - 1);
            int x0 = Math.Min((int)fx, res - 2), z0 = Math.Min((int)fz, res - 2);
            float tx = fx - x0, tz = fz - z0;
            float h = Mathf.Lerp(Mathf.Lerp(heights[z0, x0], heights[z0, x0 + 1], tx), Mathf.Lerp(heights[z0 + 1, x0], heights[z0 + 1, x0 + 1], tx), tz);
            return h * size.y;
        }
    }

    public class Terrain : Behaviour
    {
        public TerrainData terrainData;
        public Material materialTemplate;
        public float heightmapPixelError;
        public float basemapDistance;

        public static GameObject CreateTerrainGameObject(TerrainData data)
        {
            GameObject go = new GameObject("Terrain");
            go.AddComponent<Terrain>().terrainData = data;
            go.AddComponent<TerrainCollider>().terrainData = data;
            return go;
        }
    }
}
