// Plain stand-in for the Unity engine, written from what src/ calls: rendering data only. Cameras,
// sprites and animators hold what the scripts set, so a host can read it; nothing is drawn or played.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5f;
        public float aspect = 16f / 9f;

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main => Host.objects.Where(g => g.activeInHierarchy && g.CompareTag("MainCamera"))
            .SelectMany(g => g.components.OfType<Camera>()).FirstOrDefault(c => c.enabled);
    }

    public sealed class SpriteRenderer : Behaviour
    {
        public Color color = Color.white;
        public bool flipX;
        public bool flipY;

        /// <summary>The sprite's size in world units at scale 1, as the scene gives it.</summary>
        public Vector2 size = Vector2.one;

        public Bounds bounds => Bounds.Of(transform, size, Vector2.zero);
    }

    public class RuntimeAnimatorController : Object { }

    public class AnimatorOverrideController : RuntimeAnimatorController { }

    public sealed class Animator : Behaviour
    {
        private readonly Dictionary<int, object> parameters = new Dictionary<int, object>();

        public RuntimeAnimatorController runtimeAnimatorController;

        public static int StringToHash(string name) => name.GetHashCode();

        public void SetTrigger(string name) => parameters[StringToHash(name)] = true;
        public void ResetTrigger(string name) => parameters[StringToHash(name)] = false;
        public void SetFloat(string name, float value) => parameters[StringToHash(name)] = value;
        public void SetBool(string name, bool value) => parameters[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => parameters[id] = value;

        /// <summary>A trigger reads as a bool: true from SetTrigger until ResetTrigger.</summary>
        public bool GetBool(string name) => Get<bool>(name);
        public float GetFloat(string name) => Get<float>(name);
        public int GetInteger(string name) => Get<int>(name);

        private T Get<T>(string name) => parameters.TryGetValue(StringToHash(name), out object v) ? (T)v : default;
    }
}
