using UnityEngine;

/// <summary>
/// Single-instance end of the run: the player is deactivated and the game freezes at a zero time
/// scale.
/// </summary>
public class PlayerDeathManager : MonoBehaviour
{
    public static PlayerDeathManager Instance { get; private set; }

    [SerializeField] private PlayerController player;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        if (!player)
        {
            player = FindFirstObjectByType<PlayerController>();
        }
    }

    public void KillPlayer()
    {
        if (player)
        {
            player.gameObject.SetActive(false);
        }

        Time.timeScale = 0f;
    }
}
