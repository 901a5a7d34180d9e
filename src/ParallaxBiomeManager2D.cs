/*
 * Scrolls several background layers with the camera at per-layer parallax rates, moving tiles from
 * one end of each strip to the other as the camera travels. Each tile's prefab depends on two
 * things: a per-column biome state and a timed global palette. Columns are fixed-width slices of
 * world X sized by the first layer's step. Biome states are generated lazily in the cycle Forest,
 * CaveEnter, Cave, CaveExit with random lengths and stored, so a revisited column keeps its state.
 * A palette switch rebuilds every tile at once and raises a static event; Instance is set only in
 * Awake.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Infinite side-scrolling backgrounds + BIOME PHASES implemented as **chunked TRAIN/WAGON** motifs:
/// - CaveEnter/CaveExit are direction-neutral transitional prefabs with length in columns (2-5).
/// - Forest/Cave are direction-neutral state prefabs; the *state* is determined by the column index.
/// - Palette A/B is a world-wide (layer-wide) swap like Dino: plays for full duration, no transition smoothing.
/// - Biome state uses column-based duration ranges; once a column is generated for a state, it stays.
/// </summary>
public class ParallaxBiomeManager2D : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Camera cam; // if null, Camera.main used
    [SerializeField] private Transform cameraTarget; // if null, cam.transform used
    [Header("Layers (Forest has 5, Cave can have 4)")]
    [SerializeField] private Layer[] layers;

    [Header("Palette Phase (sudden change like Dino)")]
    [SerializeField] private float paletteADuration = 60f;
    [SerializeField] private float paletteBDuration = 90f;

    [Header("Biome Phase (TRAIN/WAGON, changes only in newly spawned columns)")]
    [Tooltip("Forest uzunluğu (world units). Örn: 200-500")]
    [SerializeField] private Vector2 forestDistanceRange = new Vector2(200f, 500f);
    [Tooltip("Cave uzunluğu (world units). Örn: 180-450")]
    [SerializeField] private Vector2 caveDistanceRange = new Vector2(180f, 450f);
    [Tooltip("CaveEnter/CaveExit uzunluğu kolon sayısı (tile genişliği bazlı). 2-5 önerilir.")]
    [SerializeField] private int transitionColumnsMin = 2;
    [SerializeField] private int transitionColumnsMax = 5;

    [Header("Safety")]
    [SerializeField] private float maxCameraDeltaPerFrame;


    [Serializable]
    public class Layer
    {
        [Header("Forest")]
        public GameObject forestPrefabA;
        public GameObject forestPrefabB;

        [Header("Cave Enter")]
        public GameObject caveEnterPrefabA;
        public GameObject caveEnterPrefabB;

        [Header("Cave")]
        public GameObject cavePrefabA;
        public GameObject cavePrefabB;

        [Header("Cave Exit")]
        public GameObject caveExitPrefabA;
        public GameObject caveExitPrefabB;

        [Header("Position")]
        public float y;
        public float z;
        [Tooltip("0 = auto (sprite width).")]
        public float widthOverride;

        /// <summary>
        /// Filled in by InitLayer: tileWidth is the measured or overridden width, step is the width
        /// minus the overlap so neighbours overlap slightly, and accumX is the x of the tile at
        /// index 0.
        /// </summary>
        [HideInInspector] public float tileWidth;
        [HideInInspector] public float step;
        [HideInInspector] public float accumX;

        /// <summary>
        /// The fraction of camera motion the layer follows: 1 keeps the layer fixed on screen, 0
        /// keeps it fixed in the world.
        /// </summary>
        [Range(0f, 1f)] public float parallax = 0.3f;

        [Header("Tiling")]
        [Min(3)] public int tileCount = 5;
        [Min(0f)] public float overlap = 0.02f;

        /// <summary>
        /// Ordered left to right; tile i is placed at accumX + i * step every frame.
        /// </summary>
        [HideInInspector] public readonly List<Transform> tiles = new List<Transform>();
    }

    public enum PaletteType { A, B }
    public enum BiomeState
    {
        Forest,
        CaveEnter,
        Cave,
        CaveExit
    }

    public static ParallaxBiomeManager2D Instance { get; private set; }

    public PaletteType CurrentPalette => _palette;

    /// <summary>
    /// Static, so handlers receive palette changes from whichever instance raises them.
    /// </summary>
    public static event Action<PaletteType> OnPaletteChanged;

    private PaletteType _palette;
    private float _paletteTimer;

    private float _camHalfWidth;
    private Vector3 _prevCamPos;

    // --- Biome generation (Column-chunk based) ---
    private readonly Dictionary<long, BiomeState> _biomeByColumn = new Dictionary<long, BiomeState>(2048);
    private System.Random _rng;
    /// <summary>
    /// The first column with no generated state. Columns below it are either stored in the
    /// dictionary or lie left of where generation began.
    /// </summary>
    private long _genNextColumn;
    private BiomeState _genState;
    /// <summary>
    /// The exclusive end column of the chunk currently being generated.
    /// </summary>
    private long _genStateEndColumn;
    /// <summary>
    /// The column width shared by biome lookup and generation.
    /// </summary>
    private float _stepRef = 10f;

    private void Awake()
    {
        Instance = this;

        if (!cam) cam = Camera.main;
        if (!cameraTarget && cam) cameraTarget = cam.transform;

        RecalcCamHalfWidth();
        _prevCamPos = cameraTarget ? cameraTarget.position : Vector3.zero;

        _stepRef = ComputeStepReference();
        if (_stepRef <= 0.001f) _stepRef = 10f;

        _rng = new System.Random(Environment.TickCount);

        _genState = BiomeState.Forest;
        // Generation begins one full screen width left of the camera. Tiles further left read as
        // Forest.
        var startCol = WorldXToColumn(_prevCamPos.x - _camHalfWidth * 2f);
        _genNextColumn = startCol;
        _genStateEndColumn = _genNextColumn + PickColumnsFor(_genState);

        foreach (var layer in layers)
            InitLayer(layer);

        // Sudden initial palette (same as Dino: show A from start)
        _palette = PaletteType.A;
        _paletteTimer = 0f;
        // Only handlers already subscribed when this Awake runs receive the initial A.
        OnPaletteChanged?.Invoke(_palette);
    }

    private void LateUpdate()
    {
        if (!cameraTarget || !cam) return;

        // Recomputed every frame so size or aspect changes take effect.
        RecalcCamHalfWidth();

        Vector3 camPos = cameraTarget.position;
        float camDelta = camPos.x - _prevCamPos.x;
        if (maxCameraDeltaPerFrame > 0f) camDelta = Mathf.Clamp(camDelta, -maxCameraDeltaPerFrame, maxCameraDeltaPerFrame);

        // Palette timing (sudden like Dino)
        UpdatePalettePhase();

        // Scroll + recycle per layer
        for (int li = 0; li < layers.Length; li++)
        {
            var layer = layers[li];
            if (layer.tiles.Count == 0) continue;

            // Example: the camera moves 2 units and parallax is 0.3, so the strip shifts 0.6.
            layer.accumX += camDelta * Mathf.Clamp01(layer.parallax);

            for (int i = 0; i < layer.tiles.Count; i++)
            {
                var t = layer.tiles[i];
                if (!t) continue;

                var p = t.position;
                // Laying tiles out from accumX, rather than moving each one, keeps spacing exactly
                // one step.
                p.x = layer.accumX + i * layer.step;
                p.y = layer.y;
                p.z = layer.z;
                t.position = p;
            }

            // Recycling runs after positioning so limits are tested against this frame's
            // positions.
            RecycleIfNeeded(layer, camPos.x);
        }

        _prevCamPos = camPos;
    }

    /// <summary>
    /// Public helper for mob spawning logic.
    /// </summary>
    public BiomeState GetBiomeForX(float worldX)
    {
        // This can generate new columns as a side effect, which consumes random numbers and
        // extends the biome sequence.
        var col = WorldXToColumn(worldX);
        return GetBiomeForColumn(col);
    }

    private void UpdatePalettePhase()
    {
        // Uses scaled time, so the palette clock follows Time.timeScale.
        _paletteTimer += Time.deltaTime;

        // Dino-like sudden switch:
        // A -> B after paletteADuration
        // B -> A after paletteBDuration
        if (_palette == PaletteType.A && _paletteTimer >= paletteADuration)
        {
            SwitchPalette(PaletteType.B);
        }
        else if (_palette == PaletteType.B && _paletteTimer >= paletteBDuration)
        {
            SwitchPalette(PaletteType.A);
        }
    }

    private void SwitchPalette(PaletteType newPalette)
    {
        _palette = newPalette;
        _paletteTimer = 0f;

        // Like Dino: palette change => hard replace of all tiles in all layers, immediately.
        ReplaceAllTilesAllLayers();
        OnPaletteChanged?.Invoke(_palette);
    }

    private BiomeState GetBiomeForColumn(long col)
    {
        // Past columns remain as they were generated.
        if (col < _genNextColumn)
        {
            if (_biomeByColumn.TryGetValue(col, out var existing))
                return existing;
            // A column left of the generation start was never stored, so it reads as Forest.
            return BiomeState.Forest;
        }

        // Future/current columns: generate state chunks until target col exists.
        EnsureBiomeGeneratedUpTo(col);
        if (_biomeByColumn.TryGetValue(col, out var b)) return b;
        return BiomeState.Forest;
    }

    private void EnsureBiomeGeneratedUpTo(long targetCol)
    {
        // Walks one column at a time, storing each, so a far-off target generates every column in
        // between.
        for (long col = _genNextColumn; col <= targetCol; col++)
        {
            // The state advances before the write, so the first column of a new chunk already
            // carries the new state.
            if (col >= _genStateEndColumn)
            {
                AdvanceBiomeState();
            }

            _biomeByColumn[col] = _genState;
            _genNextColumn = col + 1;
        }
    }

    private void AdvanceBiomeState()
    {
        _genState = _genState switch
        {
            BiomeState.Forest => BiomeState.CaveEnter,
            BiomeState.CaveEnter => BiomeState.Cave,
            BiomeState.Cave => BiomeState.CaveExit,
            BiomeState.CaveExit => BiomeState.Forest,
            _ => BiomeState.Forest
        };

        // At this point _genNextColumn equals the column being filled, so the new chunk starts
        // there.
        _genStateEndColumn = _genNextColumn + PickColumnsFor(_genState);
    }

    private long PickColumnsFor(BiomeState state)
    {
        // Transitional chunks: fixed *columns* (not distance), because motifs are direction-neutral.
        if (state == BiomeState.CaveEnter || state == BiomeState.CaveExit)
        {
            int min = Mathf.Max(1, transitionColumnsMin);
            int max = Mathf.Max(min, transitionColumnsMax);
            // The upper bound of Next is exclusive. With 2 and 5 this gives 2 to 5 columns; min is
            // raised to at least 1, and max is never below min.
            return _rng.Next(min, max + 1);
        }

        // State chunks: pick distance, convert to columns.
        var r = state == BiomeState.Forest ? forestDistanceRange : caveDistanceRange;
        float minDist = Mathf.Max(1f, r.x);
        float maxDist = Mathf.Max(minDist, r.y);
        double dist = _rng.NextDouble() * (maxDist - minDist) + minDist;
        // Example: a forest range of 200-500, a stepRef of 10 and a drawn distance of 317.4 give
        // ceil(31.74) = 32 columns.
        long cols = (long)Mathf.Ceil((float)dist / Mathf.Max(0.001f, _stepRef));
        return Math.Max(1, cols);
    }

    private long WorldXToColumn(float x)
    {
        float stepRef = Mathf.Max(0.001f, _stepRef);
        // Floor keeps negative positions in the right column: x = -0.5 with a step of 10 is column
        // -1.
        return (long)Mathf.Floor(x / stepRef);
    }

    private void InitLayer(Layer layer)
    {
        layer.tiles.Clear();

        // The forest prefab only measures the width; the tile actually spawned depends on its
        // column's biome.
        var template = layer.forestPrefabA ? layer.forestPrefabA : layer.forestPrefabB;
        if (!template)
        {
            layer.tileWidth = _stepRef;
        }
        else
        {
            layer.tileWidth = layer.widthOverride > 0 ? layer.widthOverride : GetPrefabWidth(template);
            if (layer.tileWidth <= 0.001f) layer.tileWidth = _stepRef;
        }

        layer.step = Mathf.Max(0.001f, layer.tileWidth - layer.overlap);

        int count = Mathf.Max(3, layer.tileCount);
        // The strip is centred on the camera: count 5 gives start -2 and tiles at -2..+2 steps,
        // while count 4 gives -2..+1.
        int start = -(count / 2);
        float camX = cameraTarget.position.x;
        layer.accumX = camX + start * layer.step;

        for (int i = 0; i < count; i++)
        {
            float x = layer.accumX + i * layer.step;
            var t = SpawnTileForX(layer, x);
            layer.tiles.Add(t);
        }
    }

    private void ReplaceAllTilesAllLayers()
    {
        for (int li = 0; li < layers.Length; li++)
        {
            var layer = layers[li];
            for (int i = 0; i < layer.tiles.Count; i++)
            {
                var t = layer.tiles[i];
                if (!t) continue;

                // The tile keeps its x, so only the palette changes; the biome is looked up again
                // for the same column.
                float x = t.position.x;
                var p = t.position;

                Destroy(t.gameObject);

                var nt = SpawnTileForX(layer, x);
                nt.position = p;
                layer.tiles[i] = nt;
            }
        }
    }

    private Transform SpawnTileForX(Layer layer, float worldX)
    {
        var biome = GetBiomeForX(worldX);
        var prefab = PickPrefab(layer, biome, _palette);

        if (!prefab)
        {
            // A missing prefab still yields a transform, so the slot keeps its index and spacing.
            var empty = new GameObject("EmptyTile");
            empty.transform.SetParent(transform, false);
            return empty.transform;
        }

        var go = Instantiate(prefab, transform);
        go.transform.position = new Vector3(worldX, layer.y, layer.z);
        return go.transform;
    }

    private void RecycleIfNeeded(Layer layer, float camX)
    {
        // Limits sit one tile width beyond each screen edge, so tiles swap while off screen.
        float leftLimit = camX - _camHalfWidth - layer.tileWidth;
        float rightLimit = camX + _camHalfWidth + layer.tileWidth;

        // Moves the leftmost tile to the right end one step past the last tile. The loop stops at
        // a destroyed first tile.
        while (layer.tiles.Count > 0 && layer.tiles[0] && layer.tiles[0].position.x < leftLimit)
        {
            var t = layer.tiles[0];
            layer.tiles.RemoveAt(0);

            float newX = layer.tiles.Count > 0 && layer.tiles[layer.tiles.Count - 1]
                ? layer.tiles[layer.tiles.Count - 1].position.x + layer.step
                : camX + _camHalfWidth;

            var newPos = new Vector3(newX, layer.y, layer.z);
            Destroy(t.gameObject);

            var nt = SpawnTileForX(layer, newX);
            nt.position = newPos;
            layer.tiles.Add(nt);

            // After removing index 0, adding a step keeps the new first tile at accumX, so the
            // next layout leaves every tile where it is.
            layer.accumX += layer.step;
        }

        // A tile only goes back to the left end where the left test would not send it straight
        // back, so a strip wider than both limits allow does not churn every frame.
        while (layer.tiles.Count > 0 && layer.tiles[layer.tiles.Count - 1] && layer.tiles[layer.tiles.Count - 1].position.x > rightLimit
               && !(layer.tiles[0] && layer.tiles[0].position.x - layer.step < leftLimit))
        {
            var t = layer.tiles[layer.tiles.Count - 1];
            layer.tiles.RemoveAt(layer.tiles.Count - 1);

            float newX = layer.tiles.Count > 0 && layer.tiles[0]
                ? layer.tiles[0].position.x - layer.step
                : camX - _camHalfWidth;

            var newPos = new Vector3(newX, layer.y, layer.z);
            Destroy(t.gameObject);

            var nt = SpawnTileForX(layer, newX);
            nt.position = newPos;
            layer.tiles.Insert(0, nt);

            // This mirrors the left-to-right case: the inserted tile becomes index 0 at the
            // lowered accumX.
            layer.accumX -= layer.step;
        }
    }

    private GameObject PickPrefab(Layer layer, BiomeState biome, PaletteType palette)
    {
        bool isA = palette == PaletteType.A;

        return biome switch
        {
            BiomeState.Forest => isA ? layer.forestPrefabA : layer.forestPrefabB,
            BiomeState.CaveEnter => isA ? layer.caveEnterPrefabA : layer.caveEnterPrefabB,
            BiomeState.Cave => isA ? layer.cavePrefabA : layer.cavePrefabB,
            BiomeState.CaveExit => isA ? layer.caveExitPrefabA : layer.caveExitPrefabB,
            _ => isA ? layer.forestPrefabA : layer.forestPrefabB
        };
    }

    /// <summary>
    /// Only the first layer sets the column width, so biome boundaries line up with that layer's
    /// tiles.
    /// </summary>
    private float ComputeStepReference()
    {
        if (layers == null || layers.Length == 0) return 10f;

        var first = layers[0];
        var template = first.forestPrefabA ? first.forestPrefabA : first.forestPrefabB;
        if (!template) return 10f;

        float w = first.widthOverride > 0 ? first.widthOverride : GetPrefabWidth(template);
        float stepRef = w - Mathf.Max(0f, first.overlap);
        return Mathf.Max(0.001f, stepRef);
    }

    /// <summary>
    /// Uses the world bounds of the first SpriteRenderer found, at the prefab's stored scale, or 0
    /// when there is none.
    /// </summary>
    private float GetPrefabWidth(GameObject prefab)
    {
        var sr = prefab.GetComponentInChildren<SpriteRenderer>();
        if (!sr) return 0f;
        return sr.bounds.size.x;
    }

    private void RecalcCamHalfWidth()
    {
        // A perspective camera gets a fixed half-width of 10.
        if (cam.orthographic) _camHalfWidth = cam.orthographicSize * cam.aspect;
        else _camHalfWidth = 10f;
    }
}
