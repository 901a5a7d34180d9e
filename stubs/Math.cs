// Plain stand-in for the Unity engine, written from what src/ calls: vectors, rotation about z,
// colours, bounds, layer masks and random numbers.
namespace UnityEngine
{
    public record struct Vector2(float x, float y)
    {
        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);
        public static Vector2 right => new Vector2(1f, 0f);
        public static Vector2 left => new Vector2(-1f, 0f);
        public static Vector2 up => new Vector2(0f, 1f);
        public static Vector2 down => new Vector2(0f, -1f);

        public float sqrMagnitude => x * x + y * y;
        public float magnitude => Mathf.Sqrt(sqrMagnitude);
        public Vector2 normalized => magnitude > 1e-5f ? this / magnitude : zero;

        public override string ToString() => $"({x}, {y})";

        public static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;
        public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public record struct Vector3(float x, float y, float z = 0f)
    {
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);

        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => Mathf.Sqrt(sqrMagnitude);

        public override string ToString() => $"({x}, {y}, {z})";

        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            Vector3 d = target - current;
            float m = d.magnitude;
            return m <= maxDistanceDelta || m == 0f ? target : current + d / m * maxDistanceDelta;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
    }

    /// <summary>A turn about z only, in degrees: the scripts never turn about another axis.</summary>
    public readonly struct Quaternion
    {
        internal readonly float z;

        private Quaternion(float z) { this.z = z; }

        public static Quaternion Euler(float x, float y, float z) => new Quaternion(z);
        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.z);
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.z + b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            float r = q.z * Mathf.Deg2Rad, c = Mathf.Cos(r), s = Mathf.Sin(r);
            return new Vector3(v.x * c - v.y * s, v.x * s + v.y * c, v.z);
        }
    }

    public static class Mathf
    {
        public const float PI = System.MathF.PI;
        public const float Deg2Rad = PI / 180f;

        public static float Sin(float f) => System.MathF.Sin(f);
        public static float Cos(float f) => System.MathF.Cos(f);
        public static float Sqrt(float f) => System.MathF.Sqrt(f);
        public static float Abs(float f) => System.MathF.Abs(f);
        public static float Floor(float f) => System.MathF.Floor(f);
        public static float Ceil(float f) => System.MathF.Ceiling(f);
        public static float Round(float f) => System.MathF.Round(f);
        public static int RoundToInt(float f) => (int)Round(f);
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static float Clamp01(float v) => Clamp(v, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float Repeat(float t, float length) => Clamp(t - Floor(t / length) * length, 0f, length);

        public static float DeltaAngle(float current, float target)
        {
            float d = Repeat(target - current, 360f);
            return d > 180f ? d - 360f : d;
        }
    }

    public record struct Color(float r, float g, float b, float a)
    {
        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        /// <summary>A box of the given size and offset, placed and scaled by the transform.</summary>
        internal static Bounds Of(Transform t, Vector2 size, Vector2 offset)
        {
            Vector3 s = t.lossyScale;
            return new Bounds(t.position + t.rotation * new Vector3(offset.x * s.x, offset.y * s.y),
                new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y)));
        }

        internal bool Overlaps(Bounds o) =>
            Mathf.Abs(center.x - o.center.x) * 2f < size.x + o.size.x &&
            Mathf.Abs(center.y - o.center.y) * 2f < size.y + o.size.y;
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }

    public static class Random
    {
        private static readonly System.Random Rng = new System.Random();

        /// <summary>max is exclusive.</summary>
        public static int Range(int min, int max) => min < max ? Rng.Next(min, max) : min;

        /// <summary>max is inclusive.</summary>
        public static float Range(float min, float max) => min + (max - min) * Rng.Next(0x1000001) / 0x1000000;
    }
}
