// The host's part that the engine plays in the game: builds the scene in code on the stand-in in
// stubs/, reads one line of held keys a frame from standard input, runs the frames and prints what
// the scene holds after each one. It also stands in for the pickups (a mask named on a line is
// equipped), the mob spawner (placing mobs and keeping them on the palette) and the ranged attack's
// clip (its events).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

var masks = new[] { "phase", "melee", "ranged", "snowflake" }.ToDictionary(id => id, id =>
{
    var mask = ScriptableObject.CreateInstance<MaskDefinition>();
    mask.maskId = id;
    mask.displayName = id;
    mask.overrideController = new AnimatorOverrideController { name = id + " override" };
    return mask;
});

// The inventory first, so the skills find it when they are enabled.
var inventoryGo = Make("MaskInventory");

var cameraGo = Make("Main Camera", y: 4.5f, tag: "MainCamera");
var cam = cameraGo.AddComponent<Camera>();
cam.orthographic = true;
var runner = cameraGo.AddComponent<RunnerCameraController>();

var player = Make("Player", y: 4.5f, tag: "Player", layer: 6);
player.AddComponent<Rigidbody2D>();
Box(player, 0.8f, 1.6f);
var controller = player.AddComponent<PlayerController>();
var dash = player.AddComponent<DashController>();
player.AddComponent<DashKillOnTouch>();
player.AddComponent<MaskSkillController>().Set("phaseMask", masks["phase"]);

var visual = Make("Visual", player.transform);
var sprite = visual.AddComponent<SpriteRenderer>();
sprite.size = new Vector2(0.8f, 1.6f);
var animator = visual.AddComponent<Animator>();
animator.runtimeAnimatorController = new RuntimeAnimatorController { name = "player base" };
visual.AddComponent<MaskAnimatorOverrideApplier>();

var melee = Make("MeleeHitbox", player.transform, 0.9f);
Box(melee, 1f, 1.2f);
melee.AddComponent<HitboxSnapToFacingAnchor2D>()
    .Set("anchorRight", Make("MeleeAnchorRight", player.transform, 0.9f).transform)
    .Set("anchorLeft", Make("MeleeAnchorLeft", player.transform, -0.9f).transform);
player.AddComponent<Mask2MeleeSkill>().Set("meleeMask", masks["melee"]).Set("hitbox", melee.AddComponent<MeleeHitboxKillOnTouch2D>());

var rangedHitbox = Make("RangedHitbox", player.transform, 3f);
Box(rangedHitbox, 4f, 1f);
rangedHitbox.AddComponent<RangedHitboxKillOnTouch2D>();
var ranged = player.AddComponent<Mask3RangedSkill>().Set("rangedMask", masks["ranged"]);

var snowflake = Make("Snowflake", player.transform);
snowflake.AddComponent<SpriteRenderer>().size = new Vector2(0.4f, 0.4f);
Box(snowflake, 0.4f, 0.4f);
snowflake.AddComponent<SnowflakeKillEnemiesOnTouch2D>();
snowflake.AddComponent<Mask4SnowflakeController>().Set("mask4", masks["snowflake"]);

inventoryGo.AddComponent<MaskInventory>().Set("dashController", dash);
runner.Set("player", player.transform);

var managers = Make("Managers");
managers.AddComponent<PlayerDeathManager>();
runner.Set("gravityManager", managers.AddComponent<GravityManager>());

// Blank tiles eight units wide, under half the view, so the layer settles; short biome runs and
// palette phases, so a short run shows them change.
var tile = new ParallaxBiomeManager2D.Layer { y = 4.5f, z = 10f };
foreach (string slot in new[] { "forest", "caveEnter", "cave", "caveExit" })
{
    foreach (string palette in new[] { "A", "B" })
    {
        var template = new GameObject(slot + palette);
        template.AddComponent<SpriteRenderer>().size = new Vector2(8f, 10f);
        tile.Set(slot + "Prefab" + palette, template);
    }
}
var backgrounds = Make("Backgrounds");
var parallax = backgrounds.AddComponent<ParallaxBiomeManager2D>()
    .Set("layers", new[] { tile })
    .Set("forestDistanceRange", new Vector2(25f, 31f))
    .Set("caveDistanceRange", new Vector2(10f, 20f))
    .Set("paletteADuration", 2f)
    .Set("paletteBDuration", 2f);
var library = backgrounds.AddComponent<MobVariantLibrary>();
foreach (string slot in new[] { "forestA", "forestB", "caveA", "caveB" })
{
    library.Set(slot, new RuntimeAnimatorController { name = "mob " + slot });
}

var enemies = new List<GameObject>();
var mobs = new List<MobApperance>();
foreach (float x in new[] { 7f, 12f, 16f })
{
    var mob = Make("Mob", x: x, y: 4.5f, tag: "Enemy");
    mob.AddComponent<Rigidbody2D>();
    mob.AddComponent<SimpleChaseMob2D>().Set("killTrigger", Box(mob, 0.8f, 0.8f, true));
    var mobVisual = Make("Visual", mob.transform);
    mobVisual.AddComponent<SpriteRenderer>();
    mobVisual.AddComponent<Animator>();
    mobs.Add(mob.AddComponent<MobApperance>());
    enemies.Add(mob);
}

var standing = Make("StandingEnemy", x: 11f, y: 4.5f, tag: "Enemy");
Box(standing, 1f, 1f);
standing.AddComponent<EnemyDeath>();
enemies.Add(standing);
var breakable = Make("BreakableWall", x: 4f, y: 4.5f, tag: "BreakableWall");
Box(breakable, 0.5f, 3f);
var wall = Make("Wall", x: 20f, y: 4.5f, layer: 7);
Box(wall, 0.5f, 3f);

// The dropdown sample's UI; a line's `dropdown A B` stands in for picking and clicking its button.
var ui = Make("DropdownSample");
var uiText = ui.AddComponent<TMPro.TextMeshProUGUI>();
var dropdownWithoutPlaceholder = ui.AddComponent<TMPro.TMP_Dropdown>();
var dropdownWithPlaceholder = ui.AddComponent<TMPro.TMP_Dropdown>();
var dropdownSample = ui.AddComponent<DropdownSample>().Set("text", uiText)
    .Set("dropdownWithoutPlaceholder", dropdownWithoutPlaceholder).Set("dropdownWithPlaceholder", dropdownWithPlaceholder);

foreach (var go in new[] { inventoryGo, cameraGo, player, managers, backgrounds, breakable, wall, standing, ui })
{
    go.SetActive(true);
}
foreach (var mob in mobs)
{
    mob.gameObject.SetActive(true);
    mob.Apply(library, mob.transform.position.x, parallax.CurrentPalette);
}
ParallaxBiomeManager2D.OnPaletteChanged += p =>
{
    Console.WriteLine($"palette changed to {p}");
    mobs.Where(m => m).ToList().ForEach(m => m.ApplyPaletteOnly(library, p));
};

var gravity = managers.GetComponent<GravityManager>();
var body = player.GetComponent<Rigidbody2D>();
int clipFramesLeft = 0;
string line;
while ((line = Console.ReadLine()) != null)
{
    var held = new List<KeyCode>();
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    for (int i = 0; i < words.Length; i++)
    {
        string word = words[i];
        if (word == "dropdown" && i + 2 < words.Length && int.TryParse(words[i + 1], out int a) && int.TryParse(words[i + 2], out int b))
        {
            dropdownWithoutPlaceholder.value = a;
            dropdownWithPlaceholder.value = b;
            dropdownSample.OnButtonClick();
            Console.WriteLine($"dropdown {a} {b}: {uiText.text}");
            i += 2;
        }
        else if (masks.TryGetValue(word, out var mask))
        {
            Console.WriteLine($"equip {word}: {(MaskInventory.Instance.TryEquip(mask) ? "taken" : "refused")}");
        }
        else if (Enum.TryParse(word, out KeyCode key))
        {
            held.Add(key);
        }
        else
        {
            Console.WriteLine($"unknown key or mask: {word}");
        }
    }

    Host.Keys(held.ToArray());
    Host.Frame();

    // The ranged clip: its events open the hitbox when the attack starts, and close it and unlock
    // ten frames later.
    if (animator.GetBool("Attack"))
    {
        animator.ResetTrigger("Attack");
        ranged.BeginRanged();
        clipFramesLeft = 10;
    }
    else if (clipFramesLeft > 0 && --clipFramesLeft == 0)
    {
        ranged.EndRanged();
        ranged.UnlockAttack();
    }

    var p = player.transform.position;
    var worn = MaskInventory.Instance.EquippedMask;
    Console.WriteLine(
        $"t={Time.time:0.00} player=({p.x:0.00},{p.y:0.00}) vel=({body.linearVelocity.x:0.00},{body.linearVelocity.y:0.00}) " +
        $"facing={controller.DesiredScreenFacing} mask={(worn ? worn.maskId : "none")} anim={animator.runtimeAnimatorController.name} " +
        $"alpha={sprite.color.a:0.00} phasing={(Physics2D.GetIgnoreLayerCollision(6, 7) ? "yes" : "no")} dashing={(dash.IsDashing ? "yes" : "no")} " +
        $"cam=({cameraGo.transform.position.x:0.00},z={cameraGo.transform.eulerAngles.z:0}) drift={gravity.DriftSpeed:0.000} " +
        $"palette={parallax.CurrentPalette} biome={parallax.GetBiomeForX(p.x)} enemies={enemies.Count(e => e)} " +
        $"mob states={string.Join(",", mobs.Where(m => m).Select(m => m.GetComponentInChildren<Animator>()).Select(a => $"{a.GetInteger("State")} {a.runtimeAnimatorController.name}"))} " +
        $"walls={(breakable ? 1 : 0)} dead={(player.activeSelf ? "no" : "yes")}");
}

// A root is built inactive, so its components wake only when the scene activates it in order.
static GameObject Make(string name, Transform parent = null, float x = 0f, float y = 0f, string tag = "Untagged", int layer = 0)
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

static BoxCollider2D Box(GameObject go, float width, float height, bool trigger = false)
{
    var box = go.AddComponent<BoxCollider2D>();
    box.size = new Vector2(width, height);
    box.isTrigger = trigger;
    return box;
}
