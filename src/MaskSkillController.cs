/*
 * Runs a timed phasing skill tied to one mask. While the equipped mask from MaskInventory matches,
 * the key starts a coroutine that turns off collisions between the player and wall layers, fades
 * the sprites and blinks them near the end. When phasing ends, whether on time, because the mask
 * changes, or because the component is disabled, collisions come back and the player is moved to
 * the nearest spot that overlaps no wall.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class MaskSkillController : MonoBehaviour
{
    [Header("Input")]
    [SerializeField] private KeyCode skillKey = KeyCode.J;

    [Header("Phasing")]
    [SerializeField] private float phaseDuration = 2.5f;

    [Tooltip("Bitişe kaç saniye kala blink başlasın")]
    [SerializeField] private float blinkLastSeconds = 0.6f;

    [Header("Which mask uses this skill?")]
    [SerializeField] private MaskDefinition phaseMask;

    [Header("Layers")]
    [Tooltip("Player layer'ı (örn: Player)")]
    [SerializeField] private int playerLayer = 6;

    [Tooltip("Wall layer'ı (örn: Wall)")]
    [SerializeField] private int wallLayer = 7;

    [Header("Visual")]
    [Range(0f, 1f)]
    [SerializeField] private float phaseAlpha = 0.55f;

    [SerializeField] private float blinkHz = 12f;

    [Range(0f, 1f)]
    [SerializeField] private float blinkLowAlpha = 0.25f;

    [Range(0f, 1f)]
    [SerializeField] private float blinkHighAlpha = 0.75f;

    [SerializeField] private float searchStep = 0.25f;

    [Tooltip("Maks arama yarıçapı")]
    [SerializeField] private float maxSearchRadius = 6f;

    private Collider2D col;
    private SpriteRenderer[] renderers;

    private bool isPhasing;
    private Coroutine phaseRoutine;
    /// <summary>
    /// Set once the OnMaskChanged handler is attached; Update keeps calling OnEnable until then.
    /// </summary>
    private bool subscribed;

    /// <summary>
    /// Static, so every instance shares this scratch buffer; only whether the count is above zero
    /// is read.
    /// </summary>
    private static readonly Collider2D[] _overlaps = new Collider2D[8];

    private void Awake()
    {
        col = GetComponent<Collider2D>();
        renderers = GetComponentsInChildren<SpriteRenderer>(true);
    }

    private void OnEnable()
    {
        // The inventory may not exist yet, so Update retries this until it does.
        subscribed = MaskInventory.Instance != null;
        if (subscribed)
            MaskInventory.Instance.OnMaskChanged += OnMaskChanged;
    }

    private void OnDisable()
    {
        if (MaskInventory.Instance != null)
            MaskInventory.Instance.OnMaskChanged -= OnMaskChanged;

        ForceStopPhasing();
    }

    private void Update()
    {
        if (!subscribed)
            OnEnable();

        if (Input.GetKeyDown(skillKey))
            TryUseSkill();
    }

    private void TryUseSkill()
    {
        if (isPhasing) return;

        var inv = MaskInventory.Instance;
        if (inv == null) return;
        if (inv.EquippedMask == null) return;
        if (phaseMask == null) return;

        // Bu skill sadece PhaseMask takılıyken aktif olsun
        if (inv.EquippedMask != phaseMask) return;

        phaseRoutine = StartCoroutine(PhaseCoroutine());
    }

    private System.Collections.IEnumerator PhaseCoroutine()
    {
        isPhasing = true;

        // Duvar/engel temas ignore
        Physics2D.IgnoreLayerCollision(playerLayer, wallLayer, true);

        // Görsel
        SetAllAlpha(phaseAlpha);

        // Phase süresi
        float t = 0f;
        // With the defaults, 2.5 minus 0.6 starts blinking at 1.9 seconds; a blink window longer
        // than the duration clamps to 0 and blinks throughout.
        float blinkStart = Mathf.Max(0f, phaseDuration - blinkLastSeconds);

        while (t < phaseDuration)
        {
            t += Time.deltaTime;

            if (t >= blinkStart)
            {
                // At 12 Hz the sine changes sign every 1/24 second, switching between the high and
                // low alpha; Time.time ties the pattern to global time rather than to when the
                // phase started.
                float wave = Mathf.Sin(Time.time * Mathf.PI * 2f * blinkHz);
                float a = wave > 0f ? blinkHighAlpha : blinkLowAlpha;
                SetAllAlpha(a);
            }

            yield return null;
        }

        // Ignore kapat
        Physics2D.IgnoreLayerCollision(playerLayer, wallLayer, false);

        // Duvarın içindeysek en yakın boş yere taşı
        if (IsInsideWall())
        {
            Vector2 safe = FindNearestFreePosition(transform.position);
            transform.position = safe;
        }

        // Normale dön
        SetAllAlpha(1f);
        isPhasing = false;
        phaseRoutine = null;
    }

    private void OnMaskChanged(MaskDefinition newMask)
    {
        // Phase aktifken maske değişirse skill'i bitir (layer/alpha geri gelsin)
        if (isPhasing && newMask != phaseMask)
            ForceStopPhasing();
    }

    private void ForceStopPhasing()
    {
        if (phaseRoutine != null)
        {
            StopCoroutine(phaseRoutine);
            phaseRoutine = null;
        }

        // Repeats the coroutine's own ending here, because a stopped coroutine never reaches those
        // lines.
        if (isPhasing)
        {
            Physics2D.IgnoreLayerCollision(playerLayer, wallLayer, false);

            if (IsInsideWall())
            {
                Vector2 safe = FindNearestFreePosition(transform.position);
                transform.position = safe;
            }

            SetAllAlpha(1f);
            isPhasing = false;
        }
    }

    private void SetAllAlpha(float a)
    {
        if (renderers == null) return;

        for (int i = 0; i < renderers.Length; i++)
        {
            var r = renderers[i];
            // The bool check skips renderers destroyed since Awake collected them, inactive
            // children included.
            if (!r) continue;

            var c = r.color;
            c.a = a;
            r.color = c;
        }
    }

    private bool IsInsideWall()
    {
        Bounds b = col.bounds;
        Vector2 center = b.center;
        // Shrinking the box to 90 percent keeps a player merely touching a wall from counting as
        // inside it.
        Vector2 size = b.size * 0.9f;

        int count = Physics2D.OverlapBoxNonAlloc(center, size, 0f, _overlaps, 1 << wallLayer);
        return count > 0;
    }

    private Vector2 FindNearestFreePosition(Vector2 origin)
    {
        Bounds b = col.bounds;
        Vector2 size = b.size * 0.9f;

        // Zaten boşsa dokunma
        if (!OverlapsWall(origin, size))
            return origin;

        // Ring ring dışa doğru dene
        for (float r = searchStep; r <= maxSearchRadius; r += searchStep)
        {
            int steps = 16;
            for (int i = 0; i < steps; i++)
            {
                float ang = (i / (float)steps) * Mathf.PI * 2f;
                Vector2 dir = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang));
                Vector2 candidate = origin + dir * r;

                if (!OverlapsWall(candidate, size))
                    return candidate;
            }
        }

        // Bulunamadıysa olduğun yerde kal
        return origin;
    }

    private bool OverlapsWall(Vector2 center, Vector2 size)
    {
        int count = Physics2D.OverlapBoxNonAlloc(center, size, 0f, _overlaps, 1 << wallLayer);
        return count > 0;
    }
}
