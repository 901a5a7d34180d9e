/*
 * Ramps a drift speed linearly from startDriftSpeed to endDriftSpeed over totalDuration seconds.
 * Each frame it pushes that speed, always with a rightward direction, to the first
 * PlayerController found in the scene. In parallel, the Loop coroutine waits a random interval,
 * picks one of four camera directions that differs from the previous one, and eases the main
 * camera's Z rotation toward it. The wait intervals shrink as elapsed time grows, so camera turns
 * come more often later on. A new turn stops any rotation still in progress, so only one rotation
 * coroutine runs at a time.
 */
using System.Collections;
using UnityEngine;

public class GravityManager : MonoBehaviour
{
    [Header("Drift Speed Scaling")]
    [SerializeField] private float startDriftSpeed = 2f;
    [SerializeField] private float endDriftSpeed = 4.5f;
    [SerializeField] private float totalDuration = 180f;

    [Header("Direction Change Timing")]
    [SerializeField] private float maxTime = 20f;
    [SerializeField] private float minTime = 10f;

    [Header("Camera Rotate")]
    [SerializeField] private float rotateDuration = 0.25f;

    /// <summary>
    /// The order right, up, left, down lines up with the 0, 90, 180 and 270 degree angles chosen in
    /// RotateCameraTo.
    /// </summary>
    private static readonly Vector2[] CamDir4 =
    {
        Vector2.right, Vector2.up, Vector2.left, Vector2.down
    };

    private float elapsedTime;
    private PlayerController playerController;
    private Transform cam;
    private Coroutine rotateCo;

    /// <summary>
    /// Both fields start at right, matching the initial 0 degree rotation from Start, so the first
    /// random turn is always to one of the other three directions.
    /// </summary>
    private Vector2 camChosen = Vector2.right;
    private Vector2 camLastChosen = Vector2.right;

    public float DriftSpeed { get; private set; }

    public float ElapsedTime => elapsedTime;

    private void Awake()
    {
        playerController = FindFirstObjectByType<PlayerController>();
        cam = Camera.main != null ? Camera.main.transform : null;
    }

    private void Start()
    {
        DriftSpeed = startDriftSpeed;

        if (playerController != null)
        {
            playerController.SetWorldDrift(Vector2.right, DriftSpeed);
        }

        RotateCameraTo(camChosen);

        StartCoroutine(Loop());
    }

    private void Update()
    {
        elapsedTime += Time.deltaTime;

        // Example with the defaults: at 90 s, t is 0.5 and the speed is 2 + (4.5 - 2) * 0.5 =
        // 3.25. From 180 s onward t is clamped to 1, so the speed stays at 4.5.
        float t = Mathf.Clamp01(elapsedTime / totalDuration);
        DriftSpeed = Mathf.Lerp(startDriftSpeed, endDriftSpeed, t);

        if (playerController != null)
        {
            playerController.SetWorldDrift(Vector2.right, DriftSpeed);
        }
    }

    private IEnumerator Loop()
    {
        while (true)
        {
            yield return new WaitForSeconds(PickRandomTime());

            PickCamDirectionNoRepeat();
            RotateCameraTo(camChosen);
        }
    }

    private void PickCamDirectionNoRepeat()
    {
        int idx;

        do
        {
            // Rerolls until the pick differs from the last direction, so each turn lands on one of
            // the three other entries.
            idx = Random.Range(0, CamDir4.Length);
        }
        while (CamDir4[idx] == camLastChosen);

        camChosen = CamDir4[idx];
        camLastChosen = camChosen;
    }

    private float PickRandomTime()
    {
        float t = Mathf.Clamp01(elapsedTime / totalDuration);
        // The upper bound shrinks from maxTime to minTime. With the defaults, at t = 0 the wait is
        // between 10 and 20 s, at t = 0.5 between 10 and 15 s, and once t reaches 1 it is always
        // 10 s.
        float maxNow = Mathf.Lerp(maxTime, minTime, t);
        return Random.Range(minTime, maxNow);
    }

    private void RotateCameraTo(Vector2 dir)
    {
        if (cam == null)
        {
            return;
        }

        // Any vector that is not right, up or left falls through to 270 degrees.
        float targetZ =
            dir == Vector2.right ? 0f :
            dir == Vector2.up ? 90f :
            dir == Vector2.left ? 180f : 270f;

        // Stopping the running rotation keeps two coroutines from writing the camera rotation at
        // the same time. The new rotation then starts from wherever the old one left off.
        if (rotateCo != null)
        {
            StopCoroutine(rotateCo);
        }

        rotateCo = StartCoroutine(RotateZ(cam, targetZ, rotateDuration));
    }

    private IEnumerator RotateZ(Transform t, float targetZ, float dur)
    {
        float startZ = t.eulerAngles.z;
        // DeltaAngle gives the shortest signed turn. For example, from 270 to 0 it gives +90
        // rather than -270, so the camera never spins the long way round.
        float delta = Mathf.DeltaAngle(startZ, targetZ);

        float time = 0f;

        while (time < dur)
        {
            time += Time.deltaTime;

            float a = Mathf.Clamp01(time / dur);
            float z = startZ + delta * a;

            t.rotation = Quaternion.Euler(0f, 0f, z);
            yield return null;
        }

        // Snaps to the exact target angle, so small float drift from the last interpolation step
        // does not remain.
        t.rotation = Quaternion.Euler(0f, 0f, targetZ);
    }
}
