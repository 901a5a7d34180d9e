/*
 * Moves a zero-gravity rigidbody with a constant world drift plus player input read in the
 * camera's screen axes, so controls stay screen-relative when the camera rolls. Update samples
 * input and picks a left or right facing. FixedUpdate sets the velocity, feeds the animator and
 * keeps the sprite upright and flipped. OverrideVelocity lets another script, such as a dash, take
 * over velocity for a time, and GetDashInputDirectionWorld gives that script a screen-relative
 * direction.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class PlayerController : MonoBehaviour
{
    [Header("Animation")]
    [SerializeField] private Animator animator;

    // Input hareketi (drift üstüne)
    [Header("Tuning")]
    [SerializeField] private float inputSpeed = 5f;

    [Header("Visual / Facing")]
    [SerializeField] private Transform visual;


    // Animator parametre isimleri
    [SerializeField] private string speedParam = "Speed";
    [SerializeField] private string isMovingParam = "IsMoving";
    [SerializeField] private float moveThreshold = 0.05f;

    [SerializeField] private bool defaultFacesLeft = true;
    [SerializeField] private float flipInputThreshold = 0.15f;

    private Rigidbody2D rb;
    private Transform cam;

    // Gravity yönü ve drift hızı
    private Vector2 worldDriftDir = Vector2.right;
    private float driftSpeed = 2f;

    // Input
    private Vector2 input;

    /// <summary>
    /// Starts as right, so a dash with no input ever pressed still has a direction.
    /// </summary>
    private Vector2 lastNonZeroInputDir = Vector2.right; // en son basılan yön (dash için fallback)

    /// <summary>
    /// -1 means screen-left and 1 means screen-right, chosen in Update from horizontal screen
    /// input.
    /// </summary>
    private int desiredScreenFacing;
    public int DesiredScreenFacing => desiredScreenFacing;

    private bool velOverride = false;
    private Vector2 overrideVel;
    private float overrideUntil;

    private SpriteRenderer visualSR;
    private Vector3 visualBaseScale;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        rb.bodyType = RigidbodyType2D.Dynamic;

        // Gravity and damping are zeroed because FixedUpdate writes the whole velocity each step.
        rb.gravityScale = 0f;
        rb.linearDamping = 0f;
        rb.angularDamping = 0f;

        rb.freezeRotation = true;
        rb.interpolation = RigidbodyInterpolation2D.Interpolate;

        if (animator == null)
            animator = GetComponentInChildren<Animator>();

        if (visual == null)
            visual = animator != null ? animator.transform : transform;

        visualSR = visual.GetComponentInChildren<SpriteRenderer>(true);

        // Scale'ı mask/level değiştirince bozulmasın diye baz alıyoruz
        visualBaseScale = visual.localScale;
        // Adjust base scale to be positive
        visualBaseScale = new Vector3(
            Mathf.Abs(visualBaseScale.x),
            Mathf.Abs(visualBaseScale.y),
            Mathf.Abs(visualBaseScale.z)
        );
        // Force visual scale to base
        visual.localScale = visualBaseScale;
    }

    private void Start()
    {
        cam = Camera.main != null ? Camera.main.transform : null;

        desiredScreenFacing = defaultFacesLeft ? -1 : 1;

        // Drift başlat
        rb.linearVelocity = worldDriftDir * driftSpeed;

        ApplyUprightToCamera();
        ApplyFacing();
    }

    public void SetWorldDrift(Vector2 dir, float speed)
    {
        worldDriftDir = dir.normalized;
        driftSpeed = speed;
    }

    public void OverrideVelocity(Vector2 vel, float duration)
    {
        velOverride = true;
        overrideVel = vel;
        overrideUntil = Time.time + duration;
    }

    public Vector2 GetDashInputDirectionWorld()
    {
        float camZ = (cam != null) ? cam.eulerAngles.z : 0f;

        Vector2 screenRight = Rotate(Vector2.right, camZ);
        Vector2 screenUp = Rotate(Vector2.up, camZ);

        // With no current input, the last pressed direction is used.
        Vector2 dirInput = (input.sqrMagnitude > 0.0001f) ? input : lastNonZeroInputDir;

        Vector2 desired = screenRight * dirInput.x + screenUp * dirInput.y;
        // If even that maps to zero, the direction falls back to world right.
        if (desired.sqrMagnitude < 0.0001f)
            desired = Vector2.right;

        return desired.normalized;
    }
    private void Update()
    {
        input.x = Input.GetAxisRaw("Horizontal");
        input.y = Input.GetAxisRaw("Vertical");
        // Normalizing keeps diagonals at unit length: (1,1) becomes about (0.707, 0.707).
        input = input.normalized;

        if (input.sqrMagnitude > 0.0001f)
            lastNonZeroInputDir = input;

        float camZ = (cam != null) ? cam.eulerAngles.z : 0f;

        // Kameranın ekran "sağ/yukarı" eksenleri
        Vector2 screenRight = Rotate(Vector2.right, camZ);
        Vector2 screenUp = Rotate(Vector2.up, camZ);

        // Input'u ekran eksenlerine göre yorumla
        Vector2 desired = screenRight * input.x + screenUp * input.y;
        // Because desired is built from screenRight, this dot equals input.x; a diagonal at 0.707
        // passes the 0.15 threshold, while small stick drift keeps the old facing.
        float dotRight = Vector2.Dot(desired, screenRight);

        if (dotRight > flipInputThreshold)
            desiredScreenFacing = 1;
        else if (dotRight < -flipInputThreshold)
            desiredScreenFacing = -1;

        // Flip input threshold'un içindeyse eski facing kalsın
    }

    private void FixedUpdate()
    {
        if (velOverride)
        {
            // While the override lasts, drift and input are ignored, and the animator gets zero
            // speed.
            if (Time.time <= overrideUntil)
            {
                rb.linearVelocity = overrideVel;

                // maskler arası geçiş/rotation güncellemesi bozulmasın diye
                ApplyUprightToCamera();
                ApplyFacing();

                UpdateAnim(Vector2.zero); // dash sırasında serbest hareket animasyonunu tetikleme
                return;
            }
            else
            {
                velOverride = false;
            }
        }

        float camZ = cam != null ? cam.eulerAngles.z : 0f;

        Vector2 screenRight = Rotate(Vector2.right, camZ);
        Vector2 screenUp = Rotate(Vector2.up, camZ);

        Vector2 inputWorld = (screenRight * input.x + screenUp * input.y) * inputSpeed;
        // With the defaults, drift right at 2 plus full right input at 5 gives 7 units per second
        // along x.
        Vector2 targetVel = worldDriftDir * driftSpeed + inputWorld;

        rb.linearVelocity = targetVel;

        UpdateAnim(inputWorld);

        ApplyUprightToCamera();
        ApplyFacing();
    }


    private void UpdateAnim(Vector2 inputVel)
    {
        if (animator == null) return;

        // Sadece input hızını kullan
        float speed = inputVel.magnitude;
        bool isMoving = speed > moveThreshold;

        animator.SetFloat(speedParam, speed);
        animator.SetBool(isMovingParam, isMoving);
    }
    private void ApplyUprightToCamera()
    {
        if (visual == null) return;

        float camZ = (cam != null) ? cam.eulerAngles.z : 0f;

        // Kameranın "yaklaşık dik" yönünü snap'le
        float snapped = camZ; // 0,90,180,270
        // camZ is 0 to 360 here. When q is 1 or 3 the angle is replaced: camZ 90 gives a local z
        // of -270, and camZ 270 gives -90. When q is 0 or 2, the raw camZ is negated, so 358 gives
        // -358.
        int q = Mathf.RoundToInt(camZ / 90f) % 4;
        if (q == 1) snapped = 270f; // 270
        else if (q == 3) snapped = 90f;   // 90

        visual.localRotation = Quaternion.Euler(0, 0, -snapped);
    }


    private void ApplyFacing()
    {
        if (visual == null) return;

        bool wantLeft = desiredScreenFacing < 0;

        // Sprite'ın varsayılan yönü istenen yönden farklıysa flip
        bool flip = (wantLeft != defaultFacesLeft);

        // scale sabit
        visual.localScale = visualBaseScale;

        if (visualSR == null) return;

        // 0..3
        int q = GetQuadrantFromZ(transform.eulerAngles.z);

        // Varsayılan: flip sıfırla
        visualSR.flipX = false;
        visualSR.flipY = false;

        // In every quadrant, flipX ends as the computed flip and flipY as false.
        if (q == 0 || q == 2)
        {
            visualSR.flipX = flip;
            visualSR.flipY = false;
            return;
        }

        visualSR.flipX = flip;
    }
    private static int GetQuadrantFromZ(float zDegrees)
    {
        // Repeat maps negatives into 0 to 360, so -90 becomes 270 and quadrant 3; 350 rounds to 4
        // and wraps to 0.
        float z = Mathf.Repeat(zDegrees, 360f);
        float snapped = Mathf.Round(z / 90f);
        return (int)(snapped % 4);
    }

    private static Vector2 Rotate(Vector2 v, float degrees)
    {
        float rad = degrees * Mathf.Deg2Rad;
        float cos = Mathf.Cos(rad);
        float sin = Mathf.Sin(rad);
        // Counterclockwise rotation: Rotate(right, 90) gives (0, 1).
        return new Vector2(
            v.x * cos - v.y * sin,
            v.x * sin + v.y * cos
        );
    }



}
