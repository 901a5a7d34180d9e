/*
 * A chasing enemy driven by a three-state machine in FixedUpdate. It idles until the player is
 * within visionRadius, waits noticeDuration in Notice, then Chases by moving straight at the
 * player until they have stayed out of range for loseSightDelay. The state number is written to an
 * animator int. Its sprite is kept upright against the camera's z rotation and flipped to face the
 * player in screen space. A player entering its trigger is killed, unless the player's
 * DashController reports a dash, in which case the mob destroys itself.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class SimpleChaseMob2D : MonoBehaviour
{
    [SerializeField] private string playerTag = "Player";

    [Header("Target")]
    [SerializeField] private Transform player;

    [Header("Chase")]
    [SerializeField] private float visionRadius = 4.5f;
    [SerializeField] private float moveSpeed = 2.2f;

    [Header("Animation (State int)")]
    [SerializeField] private Animator animator;
    [SerializeField] private string stateParam = "State"; // 0 Idle, 1 Notice, 2 Chase
    [SerializeField] private bool defaultFacesLeft = true;

    [Header("Visual / Facing (Camera-aware)")]
    [SerializeField] private Transform visual;
    [Tooltip("If player is on screen-right of mob beyond this threshold, face right; if on screen-left, face left.")]
    [SerializeField] private float flipDotThreshold = 0.05f;

    [Header("Sight Timing")]
    [SerializeField] private float noticeDuration = 0.35f;
    [SerializeField] private float loseSightDelay = 0.6f;

    [Header("Colliders")]
    [SerializeField] private Collider2D killTrigger;

    private Rigidbody2D _rb;
    private Transform _cam;

    private int _hashState;

    private enum MobState { Idle, Notice, Chase }
    private float _noticeTimer;
    private float _loseSightTimer;
    private SpriteRenderer _visualSR;
    private Vector3 _visualBaseScale;
    private int _desiredScreenFacing; // -1 = left, +1 = right
    private MobState _state;

    private void Awake()
    {
        _rb = GetComponent<Rigidbody2D>();
        _rb.gravityScale = 0f;
        _rb.freezeRotation = true;
        // Interpolation smooths the MovePosition steps between fixed updates.
        _rb.interpolation = RigidbodyInterpolation2D.Interpolate;

        if (!animator) animator = GetComponentInChildren<Animator>();
        if (!visual) visual = animator ? animator.transform : transform;
        _visualSR = visual ? visual.GetComponent<SpriteRenderer>() : null;
        if (visual)
        {
            var s = visual.localScale;
            // The absolute base scale is kept so facing is handled by SpriteRenderer.flipX, and
            // ApplyFacing restores this scale each call.
            _visualBaseScale = new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            visual.localScale = _visualBaseScale;
        }

        // Validate colliders
        if (!killTrigger)
        {
            Debug.LogError(name + ": killTrigger is not assigned!");
        }
        else if (!killTrigger.isTrigger)
        {
            Debug.LogError(name + ": killTrigger must have IsTrigger = true");
        }

        _hashState = Animator.StringToHash(stateParam);
        _desiredScreenFacing = defaultFacesLeft ? -1 : 1;

        SetAnimState(MobState.Idle);
    }

    private void Start()
    {
        _cam = Camera.main ? Camera.main.transform : null;

        if (!player)
        {
            GameObject p = GameObject.FindGameObjectWithTag(playerTag);
            if (p) player = p.transform;
        }

        // Ensure initial upright + facing is camera-aware.
        ApplyUprightToCamera();
        ApplyFacing();
    }

    private void FixedUpdate()
    {
        if (!player) return;
        // Nothing moves or changes state while the game is paused.
        if (Time.timeScale <= 0f) return;

        bool inVision = Vector2.Distance(_rb.position, player.position) <= visionRadius;
        UpdateDesiredFacing();

        switch (_state)
        {
            case MobState.Idle:
                if (inVision)
                {
                    _noticeTimer = noticeDuration;
                    SetAnimState(MobState.Notice);
                }
                break;

            case MobState.Notice:
                if (!inVision)
                {
                    SetAnimState(MobState.Idle);
                    // Losing sight during Notice returns to Idle at once, with no grace period.
                    break;
                }
                _noticeTimer -= Time.fixedDeltaTime;
                if (_noticeTimer <= 0f)
                {
                    _loseSightTimer = loseSightDelay;
                    SetAnimState(MobState.Chase);
                }
                break;

            case MobState.Chase:
                // Chase continues for loseSightDelay after leaving range: 0.6 s at a fixed step of
                // 0.02 is 30 steps.
                if (inVision) _loseSightTimer = loseSightDelay;
                else _loseSightTimer -= Time.fixedDeltaTime;

                if (_loseSightTimer <= 0f)
                {
                    SetAnimState(MobState.Idle);
                    break;
                }

                Vector2 dir = ((Vector2)player.position - _rb.position).normalized;
                // Example: a speed of 2.2 with a fixed step of 0.02 moves 0.044 units per step.
                Vector2 next = _rb.position + dir * (moveSpeed * Time.fixedDeltaTime);
                _rb.MovePosition(next);
                break;

        }

        ApplyUprightToCamera();
        ApplyFacing();
    }

    private void UpdateDesiredFacing()
    {
        if (!_cam) return;

        // Facing is determined by the desired horizontal value *in screen space*.
        // Example (after camera rotate +90): screen-right becomes world-up, which is "y" in world.
        float camZ = _cam.eulerAngles.z;
        // The world direction that appears as screen-right. Camera z 90 gives (0, 1).
        Vector2 screenRightWorldDir = Rotate(Vector2.right, camZ);
        float screenX = Vector2.Dot((Vector2)player.position - _rb.position, screenRightWorldDir);

        // The dead zone keeps facing steady when the player is nearly straight above or below on
        // screen.
        if (screenX > flipDotThreshold) _desiredScreenFacing = +1;
        else if (screenX < -flipDotThreshold) _desiredScreenFacing = -1;
        // else keep last facing
    }

    private void SetAnimState(MobState s)
    {
        _state = s;
        if (animator) animator.SetInteger(_hashState, (int)s);
    }

    private void ApplyUprightToCamera()
    {
        if (!visual) return;

        float camZ = _cam != null ? _cam.eulerAngles.z : 0f;
        float z = camZ;
        // Camera z 90 gives quadrant 1 and z 270, while 270 gives quadrant 3 and z 90. Angles near
        // 0 or 180 keep camZ, so the visual gets rotation -z.
        int quadrant = Mathf.RoundToInt(camZ / 90f) % 4;
        if (quadrant == 1) z = 270f;
        else if (quadrant == 3) z = 90f;

        visual.localRotation = Quaternion.Euler(0f, 0f, -z);
    }

    private void ApplyFacing()
    {
        if (!visual) return;

        // Flip when the wanted facing differs from the artwork. If the art faces left and the
        // player is to the right, false != true gives true.
        bool wantsFlipX = (_desiredScreenFacing < 0) != defaultFacesLeft;

        visual.localScale = _visualBaseScale;
        if (_visualSR == null) return;

        int quadrant = GetQuadrantFromZ(transform.eulerAngles.z);
        _visualSR.flipX = false;
        _visualSR.flipY = false;

        if ((quadrant % 2) == 0)
        {
            _visualSR.flipX = wantsFlipX;
        }
        else
        {
            _visualSR.flipX = wantsFlipX;
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!other.CompareTag(playerTag)) return;

        // If the player is dashing, destroy this mob and do not kill the player.
        var dash = other.GetComponentInParent<DashController>();
        // Searching parents lets a collider on a child of the player still find the dash state.
        if (dash != null && dash.IsDashing)
        {
            Destroy(gameObject);
            return;
        }

        // With no death manager present, the contact does nothing.
        PlayerDeathManager.Instance?.KillPlayer();
    }

    private static int GetQuadrantFromZ(float zDegrees)
    {
        // Repeat normalises negative angles first: -90 becomes 270, which is quadrant 3.
        return Mathf.RoundToInt(Mathf.Repeat(zDegrees, 360f) / 90f) % 4;
    }

    private static Vector2 Rotate(Vector2 v, float degrees)
    {
        float rad = degrees * Mathf.Deg2Rad;
        float cos = Mathf.Cos(rad);
        float sin = Mathf.Sin(rad);
        // Standard counterclockwise 2D rotation by the given degrees.
        return new Vector2(v.x * cos - v.y * sin, v.x * sin + v.y * cos);
    }
}
