/*
 * Each LateUpdate copies the local position, rotation and scale of one of two anchors onto this
 * object. It uses anchorRight when the player's DesiredScreenFacing is zero or positive and
 * anchorLeft otherwise. It does nothing while the player or either anchor is unassigned.
 */
using UnityEngine;

public class HitboxSnapToFacingAnchor2D : MonoBehaviour
{
    [SerializeField] private PlayerController player;
    [SerializeField] private Transform anchorRight;
    [SerializeField] private Transform anchorLeft;

    private void Awake()
    {
        if (!player)
        {
            player = GetComponentInParent<PlayerController>();
        }
    }

    private void LateUpdate()
    {
        if (!player || !anchorRight || !anchorLeft)
        {
            return;
        }

        Transform a = (player.DesiredScreenFacing >= 0) ? anchorRight : anchorLeft;

        transform.localPosition = a.localPosition;
        transform.localRotation = a.localRotation;
        transform.localScale = a.localScale;
    }
}
