/*
 * Pressing skillKey while MaskInventory's equipped mask is exactly meleeMask starts a timed swing.
 * The animator trigger fires, the hitbox opens through BeginSwing after hitDelay, and it closes
 * through EndSwing after hitActiveTime. A further skillLockTime must then pass before another
 * press is accepted. The busy flag spans this whole sequence. With the defaults, that is 0.06 +
 * 0.12 + 0.25 = 0.43 s from press to the next allowed swing.
 */
using System.Collections;
using UnityEngine;

public class Mask2MeleeSkill : MonoBehaviour
{
    [Header("Input")]
    [SerializeField] private KeyCode skillKey = KeyCode.J;

    [Header("Which mask uses this skill?")]
    [SerializeField] private MaskDefinition meleeMask;

    [Header("Animation")]
    [SerializeField] private Animator animator;
    [SerializeField] private string attackTrigger = "Melee";

    [Header("Hitbox")]
    [SerializeField] private MeleeHitboxKillOnTouch2D hitbox;

    [Tooltip("Hitbox ne kadar süre açık kalsın")]
    [SerializeField] private float hitActiveTime = 0.12f;

    [Tooltip("Tuşa basınca hitbox açılmadangecikme")]
    [SerializeField] private float hitDelay = 0.06f;

    [Header("Lock")]
    [Tooltip("Attack bitmeden tekrar basınca çalışmasın")]
    [SerializeField] private float skillLockTime = 0.25f;

    private bool busy;

    private void Awake()
    {
        if (!animator)
        {
            animator = GetComponentInChildren<Animator>();
        }
    }

    private void OnDisable()
    {
        // Deactivation ends the swing's coroutine, so the hitbox is closed and the lock released here.
        busy = false;
        if (hitbox != null)
        {
            hitbox.EndSwing();
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(skillKey))
        {
            TryAttack();
        }
    }

    private void TryAttack()
    {
        // Presses during a running swing or its lock period are ignored, not queued.
        if (busy)
        {
            return;
        }

        MaskInventory inv = MaskInventory.Instance;
        if (inv == null || inv.EquippedMask == null)
        {
            return;
        }

        if (meleeMask == null)
        {
            return;
        }

        // The comparison is by reference to the assigned asset, so any other equipped mask blocks
        // the attack.
        if (inv.EquippedMask != meleeMask)
        {
            return;
        }

        StartCoroutine(AttackRoutine());
    }

    private IEnumerator AttackRoutine()
    {
        busy = true;

        if (animator)
        {
            animator.SetTrigger(attackTrigger);
        }

        // Without a hitbox, no delay or active wait happens and only the lock period below holds
        // busy.
        if (hitbox != null)
        {
            if (hitDelay > 0f)
            {
                yield return new WaitForSeconds(hitDelay);
            }

            hitbox.BeginSwing();

            if (hitActiveTime > 0f)
            {
                yield return new WaitForSeconds(hitActiveTime);
            }

            hitbox.EndSwing();
        }

        // Runs after the hitbox has closed, so it adds to the hit timing rather than overlapping
        // it.
        if (skillLockTime > 0f)
        {
            yield return new WaitForSeconds(skillLockTime);
        }

        busy = false;
    }
}
