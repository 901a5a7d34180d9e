using System;
using UnityEngine;
using Xunit;

// The engine stand-in keeps one scene, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test builds the smallest scene it needs on the engine stand-in, wired as a scene would be,
/// and empties it afterwards.
/// </summary>
public abstract class SceneTest : IDisposable
{
    public void Dispose() => Host.Reset();

    /// <summary>A root starts inactive, so it is wired before its components wake.</summary>
    protected static GameObject Make(string name, Transform parent = null, float x = 0f, float y = 0f, string tag = "Untagged", int layer = 0)
    {
        var go = new GameObject(name) { tag = tag, layer = layer };
        if (parent == null)
        {
            go.SetActive(false);
        }
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y);
        return go;
    }

    protected static BoxCollider2D Box(GameObject go, float width = 1f, float height = 1f, bool trigger = false)
    {
        var box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(width, height);
        box.isTrigger = trigger;
        return box;
    }

    protected static void Activate(params GameObject[] roots)
    {
        foreach (var go in roots)
        {
            go.SetActive(true);
        }
    }

    protected static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Host.Frame();
        }
    }

    /// <summary>The key goes down in one frame and up in the next.</summary>
    protected static void Press(KeyCode key)
    {
        Host.Keys(key);
        Host.Frame();
        Host.Keys();
        Host.Frame();
    }

    /// <summary>Tagged Player on layer 6, with a body, a 1x1 box and a visual child that has a
    /// sprite and an animator. Inactive.</summary>
    protected static GameObject Player(float x = 0f, float y = 0f)
    {
        var player = Make("player", x: x, y: y, tag: "Player", layer: 6);
        player.AddComponent<Rigidbody2D>();
        Box(player);
        var visual = Make("visual", player.transform);
        visual.AddComponent<SpriteRenderer>();
        visual.AddComponent<Animator>();
        return player;
    }

    protected static GameObject MainCamera(float x = 0f)
    {
        var go = Make("camera", x: x, tag: "MainCamera");
        go.AddComponent<Camera>().orthographic = true;
        return go;
    }

    protected static GameObject Enemy(float x, float y = 0f)
    {
        var enemy = Make("enemy", x: x, y: y, tag: "Enemy");
        Box(enemy);
        return enemy;
    }

    protected static MaskInventory Inventory(DashController dash = null, float lifetime = 12f)
    {
        var go = Make("inventory");
        var inventory = go.AddComponent<MaskInventory>().Set("dashController", dash).Set("maskLifetimeSeconds", lifetime);
        go.SetActive(true);
        return inventory;
    }

    protected static MaskDefinition Mask(string id)
    {
        var mask = ScriptableObject.CreateInstance<MaskDefinition>();
        mask.maskId = id;
        mask.overrideController = new AnimatorOverrideController();
        return mask;
    }
}
