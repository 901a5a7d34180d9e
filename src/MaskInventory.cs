/*
 * A singleton that holds at most one equipped mask and raises OnMaskChanged with the new mask, or
 * null, on every change. TryEquip succeeds only when the slot is empty, and it starts a break
 * timer that clears the mask after maskLifetimeSeconds. Unequip, Discard and the timer each clear
 * the slot, stop the timer and raise the event. Discard, which discardKey also triggers,
 * additionally asks dashController to dash.
 */
using System.Collections;
using UnityEngine;

public class MaskInventory : MonoBehaviour
{
    public static MaskInventory Instance { get; private set; }

    public event System.Action<MaskDefinition> OnMaskChanged;

    [SerializeField] private MaskDefinition equippedMask;

    [Header("Discard")]
    [SerializeField] private KeyCode discardKey = KeyCode.K;
    [SerializeField] private DashController dashController;

    [Header("Mask Break")]
    [SerializeField] private float maskLifetimeSeconds = 12f; // 10-15 örneğin

    private Coroutine breakRoutine;

    public bool HasMask => equippedMask != null;
    public MaskDefinition EquippedMask => equippedMask;

    private void Awake()
    {
        // A second instance destroys its own GameObject, so the first one stays the Instance.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    private void Update()
    {
        if (Input.GetKeyDown(discardKey))
        {
            Discard();
        }
    }

    public bool TryEquip(MaskDefinition mask)
    {
        if (mask == null)
        {
            return false;
        }

        // An equipped mask is never replaced here. The slot must be cleared first.
        if (equippedMask != null)
        {
            return false;
        }

        equippedMask = mask;
        // Listeners see the new mask before its break timer starts.
        OnMaskChanged?.Invoke(equippedMask);
        StartBreakTimer(); // mask takılınca timer başlar
        return true;
    }

    public void Unequip()
    {
        if (equippedMask == null)
        {
            return;
        }

        StopBreakTimer();
        equippedMask = null;
        OnMaskChanged?.Invoke(null);
    }

    public void Discard()
    {
        if (equippedMask == null)
        {
            return;
        }

        StopBreakTimer();
        equippedMask = null;
        OnMaskChanged?.Invoke(null);

        if (dashController != null)
        {
            dashController.TryDash();
        }
    }

    private void BreakMask()
    {
        if (equippedMask == null)
        {
            return;
        }

        StopBreakTimer();
        equippedMask = null;
        OnMaskChanged?.Invoke(null);
    }

    private void StartBreakTimer()
    {
        // Stopping first means each equip gets a fresh full lifetime and no earlier timer
        // survives.
        StopBreakTimer();

        // A lifetime of zero or less disables breaking, and the mask stays until it is removed
        // another way.
        if (maskLifetimeSeconds > 0f)
        {
            breakRoutine = StartCoroutine(BreakAfterSeconds(maskLifetimeSeconds));
        }
    }

    private void StopBreakTimer()
    {
        if (breakRoutine != null)
        {
            StopCoroutine(breakRoutine);
            // Clearing the handle prevents a later StopBreakTimer from stopping a coroutine that
            // has already finished.
            breakRoutine = null;
        }
    }

    private IEnumerator BreakAfterSeconds(float seconds)
    {
        yield return new WaitForSeconds(seconds);

        // Hâlâ maske varsa kır
        if (equippedMask != null)
        {
            BreakMask();
        }
    }
    public bool IsEquipped(MaskDefinition mask)
    {
        // Passing null returns true when nothing is equipped.
        return equippedMask == mask;
    }
}
