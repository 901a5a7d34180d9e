using UnityEngine;

/// <summary>
/// Kill path for a dashed-into enemy; like the hitbox kills, it destroys the enemy's GameObject.
/// </summary>
public class EnemyDeath : MonoBehaviour
{
    public void Die()
    {
        Destroy(gameObject);
    }
}
