/*
 * A trigger that destroys any object tagged enemyTag it touches and then raises OnEnemyKilled with
 * that object. It has no on/off flag of its own, so it acts whenever its collider is enabled.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class SnowflakeKillEnemiesOnTouch2D : MonoBehaviour
{
    [SerializeField] private string enemyTag = "Enemy";
    [SerializeField] private bool disableHitEnemyCollider = true;

    public Action<GameObject> OnEnemyKilled;

    private Collider2D col;

    private void Awake()
    {
        col = GetComponent<Collider2D>();
        col.isTrigger = true;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        GameObject enemy = other.gameObject;
        if (!enemy.CompareTag(enemyTag))
        {
            return;
        }

        if (disableHitEnemyCollider)
        {
            Collider2D c = enemy.GetComponent<Collider2D>();
            if (c)
            {
                c.enabled = false;
            }
        }

        Destroy(enemy);
        // Raised after Destroy, but the object is still usable for the rest of the frame because
        // Unity defers the destruction.
        OnEnemyKilled?.Invoke(enemy);
    }
}
