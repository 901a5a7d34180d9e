/*
 * An asset describing a mask: an id, a display name, and an optional override controller that
 * MaskAnimatorOverrideApplier swaps in.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Game/Mask Definition", fileName = "MaskDefinition")]
public class MaskDefinition : ScriptableObject
{
    public string maskId = "mask_default";
    public string displayName = "Default Mask";

    [Header("Animator Override")]
    public AnimatorOverrideController overrideController;
}
