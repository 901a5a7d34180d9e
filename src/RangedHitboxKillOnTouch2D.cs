/*
 * A trigger hitbox that destroys any object tagged enemyTag or breakableWallTag it touches, but
 * only while it is switched on through BeginRanged. It starts off. Its collider is enabled only
 * during the active window, so contacts register only then.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class RangedHitboxKillOnTouch2D : MonoBehaviour
{
    [SerializeField] private string enemyTag = "Enemy";
    [SerializeField] private string breakableWallTag = "BreakableWall";
    [SerializeField] private bool disableHitObjectCollider = true;

    private Collider2D col;
    private bool active;

    private void Awake()
    {
        col = GetComponent<Collider2D>();
        col.isTrigger = true;
        SetActive(false);
    }

    public void BeginRanged()
    {
        SetActive(true);
    }

    public void EndRanged()
    {
        SetActive(false);
    }

    private void SetActive(bool v)
    {
        active = v;
        if (col)
        {
            col.enabled = v;
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // This guards against trigger calls that arrive while the hitbox is switched off.
        if (!active)
        {
            return;
        }

        GameObject hit = other.gameObject;

        if (!hit.CompareTag(enemyTag) && !hit.CompareTag(breakableWallTag))
        {
            return;
        }

        if (disableHitObjectCollider)
        {
            // Unity's Destroy takes effect at the end of the frame. Disabling the collider first
            // stops the object from producing more contacts in the meantime.
            Collider2D c = hit.GetComponent<Collider2D>();
            if (c)
            {
                c.enabled = false;
            }
        }

        Destroy(hit);
    }
}
