/*
 * Kills tagged enemies and removes breakable walls when this object's collider touches them, but
 * only while the DashController on the same object reports a dash in progress. Enemies are handed
 * to their EnemyDeath component, and walls are destroyed outright.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class DashKillOnTouch : MonoBehaviour
{
    [Header("Tags")]
    [SerializeField] private string enemyTag = "Enemy";
    [SerializeField] private string breakableWallTag = "BreakableWall";

    [Header("Refs")]
    [SerializeField] private DashController dash;
    [Header("Safety")]
    [SerializeField] private bool disableHitObjectCollider = true;
    private void Awake()
    {
        if (dash == null)
            dash = GetComponent<DashController>();
    }

    private void OnCollisionEnter2D(Collision2D col)
    {
        // Without a dash reference, every collision is ignored.
        if (dash == null || !dash.IsDashing) return;

        var otherGO = col.collider.gameObject;

        if (otherGO.CompareTag(enemyTag))
        {
            otherGO.GetComponent<EnemyDeath>()?.Die();

            if (disableHitObjectCollider)
            {
                var col2d = otherGO.GetComponent<Collider2D>();
                if (col2d != null) col2d.enabled = false;
            }

            return;
        }

        if (otherGO.CompareTag(breakableWallTag))
        {
            // Destroy takes effect at the end of the frame, so the wall's collider below can still
            // be found and disabled.
            Destroy(otherGO);

            if (disableHitObjectCollider)
            {
                var col2d = otherGO.GetComponent<Collider2D>();
                if (col2d != null) col2d.enabled = false;
            }

            return;
        }
    }
}
