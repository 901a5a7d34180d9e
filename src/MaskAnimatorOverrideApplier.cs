/*
 * Keeps the Animator's controller in step with the equipped mask. A mask with an
 * overrideController gets that controller. No mask, or a mask without an override, restores
 * baseController, which by default is whatever controller the Animator held at Awake. It
 * subscribes to OnMaskChanged on enable, retries each Update until MaskInventory exists, and
 * applies the current mask right after subscribing.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class MaskAnimatorOverrideApplier : MonoBehaviour
{
    [SerializeField] private Animator animator;
    [SerializeField] private RuntimeAnimatorController baseController;

    private bool subscribed;

    private void Awake()
    {
        if (!animator)
        {
            animator = GetComponent<Animator>();
        }

        if (baseController == null && animator != null)
        {
            // Captured before any override is applied, so it holds the controller that was set up
            // on the Animator itself.
            baseController = animator.runtimeAnimatorController;
        }
    }

    private void OnEnable()
    {
        // Resetting the flag makes Update keep retrying if the inventory is not there yet.
        subscribed = false;
        TrySubscribeAndRefresh();
    }

    private void OnDisable()
    {
        Unsubscribe();
    }

    private void Update()
    {
        if (!subscribed)
        {
            TrySubscribeAndRefresh();
        }
    }

    private void TrySubscribeAndRefresh()
    {
        MaskInventory inv = MaskInventory.Instance;
        if (inv == null)
        {
            return;
        }

        inv.OnMaskChanged += HandleMaskChanged;
        subscribed = true;

        HandleMaskChanged(inv.EquippedMask);
    }

    private void Unsubscribe()
    {
        MaskInventory inv = MaskInventory.Instance;
        if (inv != null)
        {
            inv.OnMaskChanged -= HandleMaskChanged;
        }

        subscribed = false;
    }

    private void HandleMaskChanged(MaskDefinition mask)
    {
        if (!animator)
        {
            return;
        }

        if (mask != null && mask.overrideController != null)
        {
            animator.runtimeAnimatorController = mask.overrideController;
            return;
        }

        animator.runtimeAnimatorController = baseController;
    }
}
