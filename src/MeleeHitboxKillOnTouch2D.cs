/*
 * Kills enemies and destroys breakable walls that a trigger hitbox touches during a swing. The
 * collider is forced to be a trigger and stays disabled until BeginSwing, and EndSwing turns it
 * off again, so hits register only between those calls.
 */
using UnityEngine;

public class MeleeHitboxKillOnTouch2D : MonoBehaviour
{
    [Header("Tags")]
    [SerializeField] private string enemyTag = "Enemy";
    [SerializeField] private string breakableWallTag = "BreakableWall";

    [Header("Safety")]
    [SerializeField] private bool disableHitObjectCollider = true;

    private Collider2D hitbox;
    private bool active;

    private void Awake()
    {
        hitbox = GetComponent<Collider2D>();
        hitbox.isTrigger = true;
        SetActive(false);
    }

    public void BeginSwing() => SetActive(true);
    public void EndSwing() => SetActive(false);

    private void SetActive(bool v)
    {
        active = v;
        if (hitbox != null) hitbox.enabled = v;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!active) return;

        var go = other.gameObject;

        if (go.CompareTag(breakableWallTag))
        {
            if (disableHitObjectCollider)
            {
                var c2d = go.GetComponent<Collider2D>();
                if (c2d != null) c2d.enabled = false;
            }

            // The target's collider is disabled first, so it raises no further contacts before
            // Destroy removes the object at frame end.
            Destroy(go);
            return;
        }
         // Enemies here are destroyed directly, with no death routine.
         if (go.CompareTag(enemyTag))
        {
            if (disableHitObjectCollider)
            {
                 var c2d = go.GetComponent<Collider2D>();
                 if (c2d != null) c2d.enabled = false;
            }
            Destroy(go);
        }
    }
}
