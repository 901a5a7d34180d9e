/*
 * Scrolls the camera right at the GravityManager drift speed times a multiplier plus a fixed
 * extra, holding y and z, and kills the player once it falls too far behind. All movement stops
 * after that.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class RunnerCameraController : MonoBehaviour
{
    [Header("Movement")]
    [SerializeField] private float yLock = 4.5f;
    [SerializeField] private float zPos = -10f;
    [SerializeField] private float speedMultiplier = 1f;

    [SerializeField] private float killBehindDistance = 6f;
    public bool IsDead { get; private set; }

    [Header("Refs")]
    [SerializeField] private Transform player;
    [SerializeField] private GravityManager gravityManager;
    [SerializeField] private float extraSpeed;
    [Header("Optional Clamp")]
    [SerializeField] private bool clampYToBounds = false;
    [SerializeField] private float minY = 0f;
    [SerializeField] private float maxY = 10f;

    private void Awake()
    {
        if (gravityManager == null)
            gravityManager = FindFirstObjectByType<GravityManager>();
    }

    private void LateUpdate()
    {
        if (IsDead) return;
        if (player == null || gravityManager == null) return;

        // Kamera ilerleme hızı: sadece gravity drift hızını kullanıyoruz.
        float dynamicMove = gravityManager.DriftSpeed * speedMultiplier + extraSpeed;

        // Sadece gravity'de set edilen hızı kullandığımız için
        // mask değişimleri / dash override'ları kamera ilerlemesine bulaşmaz.
        Vector3 pos = transform.position;
        pos.x += dynamicMove * Time.deltaTime;

        // y is forced every frame and only then clamped; with the defaults, 4.5 lies inside 0 to
        // 10 and stays unchanged.
        pos.y = yLock;

        if (clampYToBounds)
        {
            pos.y = Mathf.Clamp(pos.y, minY, maxY);
        }

        pos.z = zPos;
        transform.position = pos;

        // Player arkada kaldıysa öldür (tek seferlik)
        if (transform.position.x - player.position.x > killBehindDistance)
        {
            // IsDead is set before the call, so later frames return early and KillPlayer runs only
            // once.
            IsDead = true;
            PlayerDeathManager.Instance.KillPlayer();
        }
    }


}
