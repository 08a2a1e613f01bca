/*
 * Builds one runtime Unity Terrain covered in a procedurally generated grass texture and lets a
 * caller reshape its heightmap under the mouse. CreateTerrain must run first, because ApplyBrush
 * and FlattenAll do nothing until it has made the terrain data. ApplyBrush raycasts from
 * MapBuilder.instance.mainCam at the mouse, maps the hit to heightmap samples, reads the square
 * patch around them, changes it by brush mode scaled by frame time and writes it back.
 * RemoveTerrain destroys the GameObject along with the data, layer, texture and material created
 * at runtime.
 */
using UnityEngine;

/// <summary>
/// Smooth terrain system - freeform natural ground, unrestricted to the grid.
/// Creates a grass-textured Unity terrain and edits its heightmap with
/// raise, lower, flatten and smooth brushes.
/// </summary>
public class SmoothTerrain : MonoBehaviour
{
    public static SmoothTerrain instance;

    private Terrain terrain;
    private TerrainData terrainData;
    private TerrainCollider terrainCollider;
    private bool isActive = false;
    /// <summary>
    /// 129 is a power of two plus one, the form Unity uses for heightmap resolution.
    /// </summary>
    private int resolution = 129;
    private float terrainWidth = 100f;   // X extent
    /// <summary>
    /// Heights are stored as 0 to 1 and scaled by this value, so a stored height of 1 sits 50 units
    /// above the terrain's base.
    /// </summary>
    private float terrainHeight = 50f;    // Y range
    private float terrainLength = 100f;  // Z extent

    public bool IsActive => isActive;
    /// <summary>
    /// Reports 0 before CreateTerrain or after RemoveTerrain.
    /// </summary>
    public int Resolution => terrainData != null ? terrainData.heightmapResolution : 0;
    public int TerrainSize => terrainData != null ? (int)terrainData.size.x : 0;

    private void Awake()
    {
        if (instance == null) instance = this;
        else Destroy(this);
    }

    private void OnDestroy()
    {
        // Clears the static only when it points at this component, so a destroyed duplicate leaves
        // the live instance in place.
        if (instance == this) instance = null;
    }

    public void CreateTerrain()
    {
        // Allows only one terrain per component; repeat calls do nothing until RemoveTerrain.
        if (terrain != null) return;

        // ---- TerrainData ----
        terrainData = new TerrainData();
        terrainData.heightmapResolution = resolution;
        terrainData.size = new Vector3(terrainWidth, terrainHeight, terrainLength);

        // ---- Default layer (solid grass) ----
        TerrainLayer grass = new TerrainLayer();
        Texture2D grassTex = MakeGrassTexture(128);
        grass.diffuseTexture = grassTex;
        grass.tileSize = new Vector2(4f, 4f);
        terrainData.terrainLayers = new[] { grass };

        // ---- Alphamaps (all grass) ----
        float[,,] alphamaps = terrainData.GetAlphamaps(0, 0, terrainData.alphamapWidth, terrainData.alphamapHeight);
        // With a single layer, a weight of 1 for layer 0 at every alphamap texel paints the whole
        // surface grass.
        for (int y = 0; y < terrainData.alphamapHeight; y++)
            for (int x = 0; x < terrainData.alphamapWidth; x++)
                alphamaps[y, x, 0] = 1f;
        terrainData.SetAlphamaps(0, 0, alphamaps);

        // ---- Create terrain GO and center it on the origin ----
        GameObject terrainGO = Terrain.CreateTerrainGameObject(terrainData);
        terrainGO.name = "SmoothTerrain_V2";
        // A terrain extends from its position along +X and +Z, so shifting by half of each size
        // centres it on the origin, with corners at (-50,0,-50) and (50,0,50). SetParent keeps
        // this world position.
        terrainGO.transform.position = new Vector3(-terrainWidth / 2f, 0, -terrainLength / 2f);
        terrainGO.transform.SetParent(transform);
        terrain = terrainGO.GetComponent<Terrain>();

        // ---- Material ----
        Shader terrainShader = Shader.Find("Nature/Terrain/Standard");
        if (terrainShader == null) terrainShader = Shader.Find("Nature/Terrain/Diffuse");
        if (terrainShader == null) terrainShader = Shader.Find("Mobile/Diffuse");

        // Tries three shaders in turn; if none is found, materialTemplate stays null.
        if (terrainShader != null)
        {
            terrain.materialTemplate = new Material(terrainShader);
        }
        else
        {
            terrain.materialTemplate = null;
        }

        // ---- Terrain LOD ----
        terrain.heightmapPixelError = 5f;
        // At 500 units, more than the 100-unit extent, the low-resolution base map is not used
        // across the terrain's own area.
        terrain.basemapDistance = 500f;

        // ---- Collider (required for raycasting in editor) ----
        terrainCollider = terrainGO.GetComponent<TerrainCollider>();
        // A TerrainCollider is added only if none is present; assigning the data keeps collision
        // matching the edited heights, which the brush raycast depends on.
        if (terrainCollider == null)
            terrainCollider = terrainGO.AddComponent<TerrainCollider>();
        terrainCollider.terrainData = terrainData;

        isActive = true;
        Debug.Log("[SmoothTerrain] Created smooth terrain V2");
    }

    public void SetActive(bool active)
    {
        // The flag changes even when no terrain exists yet.
        isActive = active;
        if (terrain != null)
            terrain.gameObject.SetActive(active);
    }

    // ==================== BRUSH MODES ====================

    public void ApplyBrush(string brushMode, float radius, float strength)
    {
        if (terrain == null || terrainData == null) return;

        // Raycast from the mouse position through the builder camera.
        Vector2 mouse = UnityEngine.InputSystem.Mouse.current.position.ReadValue();
        Ray ray = MapBuilder.instance.mainCam.ScreenPointToRay(mouse);
        RaycastHit hit;
        // Returns when nothing is hit within 500 units.
        if (!Physics.Raycast(ray, out hit, 500f)) return;
        if (hit.collider != terrainCollider) return; // reject hits on other map geometry

        Vector3 terrainPos = terrain.transform.position;
        // The offset is measured from the terrain's corner, not from its centre.
        Vector3 localPos = hit.point - terrainPos;

        int res = terrainData.heightmapResolution;
        float w = terrainData.size.x;
        float l = terrainData.size.z;

        // Example: with the centred terrain, world x = 0 gives localPos.x = 50 and u = 0.5.
        float u = localPos.x / w;  // 0 (edge) to 1 (edge)
        float v = localPos.z / l;

        // Converts the world-unit radius to heightmap samples: radius 5 gives ceil(5 / 100 × 129)
        // = ceil(6.45) = 7.
        int pixelRadius = Mathf.CeilToInt(radius / w * res);
        // Example: u = 0.5 gives round(0.5 × 128) = 64.
        int cx = Mathf.RoundToInt(u * (res - 1));
        int cz = Mathf.RoundToInt(v * (res - 1));

        int imageX = Mathf.Max(0, cx - pixelRadius);
        int imageZ = Mathf.Max(0, cz - pixelRadius);
        // The patch is clipped to the heightmap edges. With cx = 64 and a radius of 7, X runs from
        // 57 to 71, so the width is 15; with cx = 2 it starts at 0 and the width is 10.
        int imageW = Mathf.Min(res - 1, cx + pixelRadius) - imageX + 1;
        int imageH = Mathf.Min(res - 1, cz + pixelRadius) - imageZ + 1;

        if (imageW <= 0 || imageH <= 0) return;

        // The array is indexed [z, x] (row, then column), which is why every loop writes
        // heights[z, x].
        float[,] heights = terrainData.GetHeights(imageX, imageZ, imageW, imageH);
        // Scaling by frame time makes a held brush change the ground per second rather than per
        // frame.
        float dt = Time.deltaTime;

        if (brushMode == "Raise")
        {
            for (int z = 0; z < imageH; z++)
            {
                for (int x = 0; x < imageW; x++)
                {
                    float dist = Vector2.Distance(new Vector2(imageX + x, imageZ + z), new Vector2(cx, cz));
                    float falloff = 1f - Mathf.Clamp01(dist / pixelRadius);
                    // Falloff is 1 at the centre and 0 at the radius; squaring softens the edge,
                    // so halfway out gives 0.5, squared to 0.25.
                    falloff *= falloff;
                    // Example: strength 1 at the centre with dt 0.016 adds 0.0016, which is 0.08
                    // world units on the 50-unit height range.
                    heights[z, x] += strength * falloff * dt * 0.1f;
                    heights[z, x] = Mathf.Clamp01(heights[z, x]);
                }
            }
        }
        else if (brushMode == "Lower")
        {
            for (int z = 0; z < imageH; z++)
            {
                for (int x = 0; x < imageW; x++)
                {
                    float dist = Vector2.Distance(new Vector2(imageX + x, imageZ + z), new Vector2(cx, cz));
                    float falloff = 1f - Mathf.Clamp01(dist / pixelRadius);
                    falloff *= falloff;
                    heights[z, x] -= strength * falloff * dt * 0.1f;
                    // Clamping keeps heights in the 0 to 1 range, so lowering stops at the
                    // terrain's base.
                    heights[z, x] = Mathf.Clamp01(heights[z, x]);
                }
            }
        }
        else if (brushMode == "Flatten")
        {
            // The target is the stored height at the brush centre, with indices clamped to stay
            // inside the patch.
            float targetHeight = heights[Mathf.Clamp(cz - imageZ, 0, imageH-1), Mathf.Clamp(cx - imageX, 0, imageW-1)];
            for (int z = 0; z < imageH; z++)
            {
                for (int x = 0; x < imageW; x++)
                {
                    float dist = Vector2.Distance(new Vector2(imageX + x, imageZ + z), new Vector2(cx, cz));
                    float falloff = 1f - Mathf.Clamp01(dist / pixelRadius);
                    // Mathf.Lerp clamps its factor to 1, so a high strength or a long frame snaps
                    // a sample straight to the target.
                    heights[z, x] = Mathf.Lerp(heights[z, x], targetHeight, falloff * strength * dt * 2f);
                }
            }
        }
        else if (brushMode == "Smooth")
        {
            // Averages read from the untouched copy; working in place would let each sample use
            // neighbours that were already smoothed.
            float[,] smoothed = (float[,])heights.Clone();
            // The patch's outer ring is skipped because those samples lack all four neighbours
            // inside the patch.
            for (int z = 1; z < imageH - 1; z++)
            {
                for (int x = 1; x < imageW - 1; x++)
                {
                    float dist = Vector2.Distance(new Vector2(imageX + x, imageZ + z), new Vector2(cx, cz));
                    float falloff = 1f - Mathf.Clamp01(dist / pixelRadius);
                    if (falloff <= 0) continue;

                    float avg = (heights[z-1, x] + heights[z+1, x] + heights[z, x-1] + heights[z, x+1]) * 0.25f;
                    smoothed[z, x] = Mathf.Lerp(heights[z, x], avg, falloff * strength * dt * 2f);
                }
            }
            heights = smoothed;
        }

        // The patch goes back at the same offset it was read from.
        terrainData.SetHeights(imageX, imageZ, heights);
    }

    // ==================== FLATTEN ====================

    public void FlattenAll()
    {
        if (terrainData == null) return;
        int res = terrainData.heightmapResolution;
        // A new float array is all zeros, so the whole surface drops to height 0.
        float[,] heights = new float[res, res];
        terrainData.SetHeights(0, 0, heights);
        Debug.Log("[SmoothTerrain] Flattened all terrain");
    }

    // ==================== REMOVE ====================

    public void RemoveTerrain()
    {
        if (terrain != null)
        {
            // Destroy takes effect at the end of the frame, so the terrain's material is still
            // readable on the next lines.
            Destroy(terrain.gameObject);
            // The data, layer, texture and material made at runtime are assets: they go only when destroyed
            if (terrain.materialTemplate != null) Destroy(terrain.materialTemplate);
            // Each layer's texture and the layer itself are destroyed.
            foreach (TerrainLayer layer in terrainData.terrainLayers) { Destroy(layer.diffuseTexture); Destroy(layer); }
            Destroy(terrainData);
            terrain = null;
            terrainData = null;
            terrainCollider = null;
        }

        // Set false even when there was no terrain to remove.
        isActive = false;
        Debug.Log("[SmoothTerrain] Removed smooth terrain");
    }

    private static Texture2D MakeGrassTexture(int size)
    {
        // Procedural, noise-based grass texture with no asset dependency.
        Texture2D tex = new Texture2D(size, size, TextureFormat.RGB24, true);
        Color baseColor = new Color(0.28f, 0.52f, 0.18f);
        Color lighter = new Color(0.38f, 0.62f, 0.24f);
        Color darker = new Color(0.18f, 0.38f, 0.10f);
        Color warm = new Color(0.45f, 0.58f, 0.22f);

        // A random offset shifts where the noise is sampled, so each terrain created gets a
        // different pattern.
        float randomOffset = Random.Range(0f, 100f);

        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                // Multiple noise layers for grass-like variation
                float noise1 = Mathf.PerlinNoise((x + randomOffset) * 0.05f, (y + randomOffset) * 0.05f); // broad
                float noise2 = Mathf.PerlinNoise((x + randomOffset) * 0.15f, (y + randomOffset) * 0.15f); // medium
                float noise3 = Mathf.PerlinNoise((x + randomOffset) * 0.6f, (y + randomOffset) * 0.6f);   // fine

                // Blend base colors based on noise
                Color c = Color.Lerp(darker, lighter, noise1);
                c = Color.Lerp(c, warm, noise2 * 0.25f);
                c = Color.Lerp(c, baseColor, noise3 * 0.3f);

                // Subtle brightness variation for grain
                float brightness = 0.92f + noise3 * 0.16f;
                c *= brightness;

                tex.SetPixel(x, y, c);
            }
        }

        // Uploads the pixels and rebuilds the mip chain that was requested when the texture was
        // created.
        tex.Apply(true); // generate mipmaps
        // Repeat wrapping is needed because the layer tiles the texture every 4 units across the
        // 100-unit terrain.
        tex.wrapMode = TextureWrapMode.Repeat;
        tex.filterMode = FilterMode.Bilinear;
        return tex;
    }

    /// <summary>
    /// Returns a w by h texture filled with one colour, without mipmap settings or wrap changes.
    /// </summary>
    private static Texture2D MakeTex(int w, int h, Color c)
    {
        Color[] pix = new Color[w * h];
        for (int i = 0; i < pix.Length; i++) pix[i] = c;
        Texture2D tex = new Texture2D(w, h);
        tex.SetPixels(pix);
        tex.Apply();
        return tex;
    }
}
