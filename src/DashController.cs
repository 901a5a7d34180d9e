/*
 * Gives the object a short dash. TryDash enforces a cooldown and asks the PlayerController to hold
 * a fixed velocity along its dash input direction for dashDuration. It also fires the animator
 * trigger and starts a coroutine that keeps IsDashing true for that same window, so other scripts
 * such as mobs can check whether a dash is in progress.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class DashController : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Animator animator;          // Animator bu objede veya child'da olabilir
    [SerializeField] private PlayerController player;    // Dash için hız vektörünü buradan set edeceğiz

    [Header("Dash Tuning")]
    [SerializeField] private float dashSpeed = 14f;
    [SerializeField] private float dashDuration = 0.12f;
    [SerializeField] private float dashCooldown = 0.35f;

    [Header("Animator")]
    [SerializeField] private string dashTrigger = "Dash";

    public bool IsDashing { get; private set; }

    /// <summary>
    /// Time.time before which TryDash refuses. It starts at 0, so the first call always succeeds.
    /// </summary>
    private float nextDashTime;
    private Coroutine dashRoutine;

    private void Awake()
    {
        if (animator == null) animator = GetComponentInChildren<Animator>();
        if (player == null) player = GetComponent<PlayerController>();
    }

    public bool TryDash()
    {
        if (Time.time < nextDashTime) return false;

        // The cooldown counts from the start of the dash. With the defaults, a dash at t=1.0 runs
        // until 1.12 and blocks the next one until 1.35.
        nextDashTime = Time.time + dashCooldown;

        // Dash yönü: geçici olarak "hareket yönü" gibi davran
        var dir = player != null ? player.GetDashInputDirectionWorld() : Vector2.right;

        if (player != null)
            player.OverrideVelocity(dir * dashSpeed, dashDuration);

        if (animator != null)
            animator.SetTrigger(dashTrigger);

        // Stopping an earlier window keeps its coroutine from clearing IsDashing partway through
        // the new dash when the cooldown is shorter than the duration.
        if (dashRoutine != null) StopCoroutine(dashRoutine);
        dashRoutine = StartCoroutine(DashWindow(dashDuration));

        return true;
    }

    private IEnumerator DashWindow(float duration)
    {
        IsDashing = true;
        yield return new WaitForSeconds(duration);
        IsDashing = false;
        dashRoutine = null;
    }
}
