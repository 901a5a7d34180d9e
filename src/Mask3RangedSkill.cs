/*
 * Pressing skillKey while rangedMask is equipped fires the animator's attack trigger and locks
 * further use. The lock clears when UnlockAttack is called, when the equipped mask changes, on
 * enable, or after hardUnlockSeconds. BeginRanged and EndRanged forward to the ranged hitbox to
 * switch it on and off.
 */
using UnityEngine;

public class Mask3RangedSkill : MonoBehaviour
{
    [Header("Mask")]
    [SerializeField] private MaskDefinition rangedMask;

    [SerializeField] private KeyCode skillKey = KeyCode.J;

    [Header("Animator")]
    [SerializeField] private Animator animator;
    [SerializeField] private string attackTrigger = "Attack";

    [Header("Optional safety")]
    [SerializeField] private float hardUnlockSeconds = 0.6f;

    private bool locked;
    /// <summary>
    /// A value of -1 means no pending deadline. Update only checks the deadline while it is
    /// positive.
    /// </summary>
    private float unlockAt = -1f;
    private bool subscribed;

    [SerializeField] private RangedHitboxKillOnTouch2D rangedHitbox;

    private void Awake()
    {
        if (!animator)
        {
            animator = GetComponentInChildren<Animator>();
        }

        if (!rangedHitbox)
        {
            // The true argument lets this also find a hitbox on an inactive child.
            rangedHitbox = GetComponentInChildren<RangedHitboxKillOnTouch2D>(true);
        }
    }

    private void OnEnable()
    {
        // The inventory may not exist yet, so Update retries this until it does.
        subscribed = MaskInventory.Instance != null;
        if (subscribed)
        {
            MaskInventory.Instance.OnMaskChanged += OnMaskChanged;
        }

        ForceUnlock();
    }

    private void OnDisable()
    {
        if (MaskInventory.Instance != null)
        {
            MaskInventory.Instance.OnMaskChanged -= OnMaskChanged;
        }
    }

    private void Update()
    {
        if (!subscribed)
        {
            // While MaskInventory is still missing, this retry also runs ForceUnlock every frame.
            OnEnable();
        }

        // Example: a press at Time.time 10 sets unlockAt to 10.6. If nothing unlocks sooner, this
        // clears the lock on the first frame at or after 10.6.
        if (locked && unlockAt > 0f && Time.time >= unlockAt)
        {
            ForceUnlock();
        }

        if (Input.GetKeyDown(skillKey))
        {
            TryUse();
        }
    }

    private void OnMaskChanged(MaskDefinition m)
    {
        ForceUnlock();
    }

    private void TryUse()
    {
        if (locked)
        {
            return;
        }

        MaskInventory inv = MaskInventory.Instance;
        if (inv == null)
        {
            return;
        }

        if (inv.EquippedMask != rangedMask)
        {
            return;
        }

        // The lock is set before the animation starts, so repeated presses within the same attack
        // are ignored.
        locked = true;
        unlockAt = Time.time + hardUnlockSeconds;

        // Clearing the trigger first keeps a stale trigger from a previous press from stacking
        // with this one.
        animator.ResetTrigger(attackTrigger);
        animator.SetTrigger(attackTrigger);
    }

    public void UnlockAttack()
    {
        ForceUnlock();
    }

    private void ForceUnlock()
    {
        locked = false;
        unlockAt = -1f;
    }

    public void BeginRanged()
    {
        if (rangedHitbox)
        {
            rangedHitbox.BeginRanged();
        }
    }

    public void EndRanged()
    {
        if (rangedHitbox)
        {
            rangedHitbox.EndRanged();
        }
    }
}
