/*
 * A snowflake orbits the player while mask4 is equipped and can dash at the nearest enemy-tagged
 * collider. A four-state machine drives it. Off hides the sprite and disables the collider. Orbit
 * circles the player and listens for skillKey. Attacking moves toward the chosen target until it
 * arrives, the target disappears, the time cap passes, or the killer reports a kill. Returning
 * moves back to its orbit point and then resumes orbiting. MaskInventory's OnMaskChanged switches
 * it between Off and Orbit. That subscription is retried in Update until the inventory exists.
 */
using UnityEngine;

public class Mask4SnowflakeController : MonoBehaviour
{
    [Header("Mask")]
    [SerializeField] private MaskDefinition mask4;

    [Header("Orbit")]
    [SerializeField] private Vector2 centerOffset = Vector2.zero; // player’a göre
    [SerializeField] private float orbitRadius = 0.6f;
    [SerializeField] private float orbitDegreesPerSecond = 180f;
    [SerializeField] private float orbitStartAngleDeg = 0f;

    [Header("Refs")]
    [SerializeField] private Transform player;
    [SerializeField] private SnowflakeKillEnemiesOnTouch2D killer;

    [Header("Skill Input")]
    [SerializeField] private KeyCode skillKey = KeyCode.J;

    [Header("Target Scan")]
    [SerializeField] private float scanRadius = 5f;
    /// <summary>
    /// ~0 sets every bit, so the scan covers all layers by default.
    /// </summary>
    [SerializeField] private LayerMask scanLayerMask = ~0;
    [SerializeField] private string enemyTag = "Enemy";

    [Header("Attack Move")]
    [SerializeField] private float attackSpeed = 18f;
    [SerializeField] private float returnSpeed = 20f;
    [SerializeField] private float maxAttackTime = 0.35f;
    [SerializeField] private float arriveDistance = 0.15f;

    private enum State { Off, Orbit, Attacking, Returning }
    private State state = State.Off;

    /// <summary>
    /// The angle only advances in OrbitTick. While attacking or returning it stays frozen, so the
    /// return point is the orbit position the snowflake left from.
    /// </summary>
    private float orbitAngle;
    private Transform targetEnemy;
    private float attackEndTime;

    private SpriteRenderer sr;
    private Collider2D col;

    private bool subscribed;

    private void Awake()
    {
        if (!player)
        {
            PlayerController pc = FindFirstObjectByType<PlayerController>();
            if (pc)
            {
                player = pc.transform;
            }
        }

        sr = GetComponent<SpriteRenderer>();
        col = GetComponent<Collider2D>();
        if (col)
        {
            // A trigger collider lets the snowflake pass through objects while still producing
            // OnTriggerEnter2D for the killer component.
            col.isTrigger = true;
        }

        if (!killer)
        {
            killer = GetComponent<SnowflakeKillEnemiesOnTouch2D>();
        }

        orbitAngle = orbitStartAngleDeg;

        // The snowflake starts hidden and without a collider until a mask change says mask4 is
        // equipped.
        SetActive(false);
    }

    private void OnEnable()
    {
        // Subscribed here, as OnDisable removes it, so kills are reported after a re-enable too.
        if (killer)
        {
            killer.OnEnemyKilled += HandleEnemyKilled;
        }

        // Clearing the flag first makes the attempt below run even if a previous enable had
        // subscribed.
        subscribed = false;
        TrySubscribeAndRefresh();
    }

    private void OnDisable()
    {
        Unsubscribe();

        if (killer)
        {
            killer.OnEnemyKilled -= HandleEnemyKilled;
        }
    }

    private void Update()
    {
        if (!subscribed)
        {
            TrySubscribeAndRefresh();
        }

        if (state == State.Off)
        {
            return;
        }

        // Without a player transform, every state freezes in place, since all movement is relative
        // to the player.
        if (!player)
        {
            return;
        }

        if (state == State.Orbit)
        {
            OrbitTick();

            // Attacks can start only from Orbit, so presses during an attack or return are
            // ignored.
            if (Input.GetKeyDown(skillKey))
            {
                TryStartAttack();
            }
            return;
        }

        if (state == State.Attacking)
        {
            AttackTick();
            return;
        }

        if (state == State.Returning)
        {
            ReturnTick();
        }
    }

    private void TrySubscribeAndRefresh()
    {
        MaskInventory inv = MaskInventory.Instance;
        if (inv == null)
        {
            return;
        }

        inv.OnMaskChanged += OnMaskChanged;
        subscribed = true;

        // Applies the current mask immediately, so the snowflake appears even if mask4 was
        // equipped before this subscription.
        OnMaskChanged(inv.EquippedMask);
    }

    private void Unsubscribe()
    {
        MaskInventory inv = MaskInventory.Instance;
        if (inv != null)
        {
            inv.OnMaskChanged -= OnMaskChanged;
        }

        subscribed = false;
    }

    private void OnMaskChanged(MaskDefinition m)
    {
        // Unequipping or equipping any other mask turns the snowflake off, even mid-attack.
        if (m == null || m != mask4)
        {
            state = State.Off;
            targetEnemy = null;
            SetActive(false);
            return;
        }

        SetActive(true);
        state = State.Orbit;
        // Re-entering Orbit drops any target. If mask4 is reported again during an attack, the
        // snowflake jumps back to orbiting from its current position.
        targetEnemy = null;
    }

    private void SetActive(bool v)
    {
        if (sr)
        {
            sr.enabled = v;
        }

        if (col)
        {
            col.enabled = v;
        }
    }

    private void OrbitTick()
    {
        orbitAngle += orbitDegreesPerSecond * Time.deltaTime;
        // Keeps the angle within 0 to 360. For example, at 180 deg/s over a 0.1 s frame, 350
        // becomes 368 and wraps to 8.
        orbitAngle = Mathf.Repeat(orbitAngle, 360f);

        float rad = orbitAngle * Mathf.Deg2Rad;
        // Angle 0 puts the snowflake orbitRadius to the right of the centre, and 90 puts it
        // directly above.
        Vector2 o = new Vector2(Mathf.Cos(rad), Mathf.Sin(rad)) * orbitRadius;

        Vector3 center = player.position + (Vector3)centerOffset;
        transform.position = center + (Vector3)o;
    }

    private void TryStartAttack()
    {
        // The scan is centred on the player plus centerOffset, but the nearest enemy below is
        // measured from player.position alone. Squared distances give the same ordering without a
        // square root.
        Collider2D[] hits = Physics2D.OverlapCircleAll(player.position + (Vector3)centerOffset, scanRadius, scanLayerMask);
        if (hits == null || hits.Length == 0)
        {
            return;
        }

        Transform best = null;
        float bestDist = float.PositiveInfinity;

        for (int i = 0; i < hits.Length; i++)
        {
            GameObject go = hits[i].gameObject;
            // Colliders that do not carry enemyTag are skipped. If none remain, best stays null
            // and no attack starts.
            if (!go || !go.CompareTag(enemyTag))
            {
                continue;
            }

            float d = (go.transform.position - player.position).sqrMagnitude;
            if (d < bestDist)
            {
                bestDist = d;
                best = go.transform;
            }
        }

        if (best == null)
        {
            return;
        }

        targetEnemy = best;
        state = State.Attacking;
        // The attack is capped at maxAttackTime, so a target that outruns the snowflake cannot
        // hold it in Attacking.
        attackEndTime = Time.time + maxAttackTime;
    }

    private void AttackTick()
    {
        // A destroyed target compares equal to null through Unity's overloaded ==. A kill by
        // another source also sends the snowflake back.
        if (targetEnemy == null || Time.time > attackEndTime)
        {
            targetEnemy = null;
            state = State.Returning;
            return;
        }

        Vector3 target = targetEnemy.position;
        // MoveTowards never overshoots the target. At the default 18 units/s and 60 fps it covers
        // at most 0.3 units per frame.
        transform.position = Vector3.MoveTowards(transform.position, target, attackSpeed * Time.deltaTime);

        float dist = (transform.position - target).sqrMagnitude;
        // Compares squared values. With the default 0.15, arrival means within a squared distance
        // of 0.0225.
        if (dist <= arriveDistance * arriveDistance)
        {
            targetEnemy = null;
            state = State.Returning;
        }
    }

    private void ReturnTick()
    {
        float rad = orbitAngle * Mathf.Deg2Rad;
        Vector2 o = new Vector2(Mathf.Cos(rad), Mathf.Sin(rad)) * orbitRadius;

        // The return point is recomputed every frame from the player's current position, so it
        // follows a moving player.
        Vector3 center = player.position + (Vector3)centerOffset + (Vector3)o;

        transform.position = Vector3.MoveTowards(transform.position, center, returnSpeed * Time.deltaTime);

        float dist = (transform.position - center).sqrMagnitude;
        if (dist <= arriveDistance * arriveDistance)
        {
            // Orbiting resumes from the frozen orbitAngle, so the movement continues without a
            // jump.
            state = State.Orbit;
        }
    }

    private void HandleEnemyKilled(GameObject killed)
    {
        // Kills made while orbiting or returning, when the collider is also enabled, leave the
        // state unchanged.
        if (state == State.Attacking)
        {
            targetEnemy = null;
            state = State.Returning;
        }
    }
}
