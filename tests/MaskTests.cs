/*
 * Checks MaskInventory and the behaviours that react to the worn mask, each test on a fresh scene
 * built with the SceneTest helpers. Tests equip and drop masks through the inventory, drive input
 * with Press or with keys held through Host.Keys, advance time with Frames, and then read fields,
 * animator parameters, object liveness and layer-collision flags. Times are counted in frames of
 * 0.02 s, the step that the world tests assume in their own numbers. The last test covers the
 * TMPro dropdown sample, which needs no frames at all.
 */
using UnityEngine;
using Xunit;

public class MaskTests : SceneTest
{
    [Fact]
    public void InventoryTakesOneMaskTellsListenersDiscardsWithKAndDashesAndUnequips()
    {
        var player = Player();
        var dash = player.AddComponent<DashController>();
        Activate(player);
        var inventory = Inventory(dash);
        var (a, b) = (Mask("a"), Mask("b"));
        // The listener overwrites told on every change, so each later assert shows what the most
        // recent notification carried.
        MaskDefinition told = b;
        inventory.OnMaskChanged += m => told = m;

        // A null mask is refused. The inventory holds one mask at most, so b is refused while a is
        // worn and a stays equipped.
        Assert.False(inventory.TryEquip(null));
        Assert.True(inventory.TryEquip(a));
        Assert.Same(a, told);
        Assert.False(inventory.TryEquip(b));
        Assert.Same(a, inventory.EquippedMask);

        // K drops the worn mask, and listeners are told null. With the DashController wired in,
        // the same press also starts a dash.
        Press(KeyCode.K);
        Assert.Null(told);
        Assert.False(inventory.HasMask);
        Assert.True(dash.IsDashing);

        // Unequip also reports null to listeners and leaves EquippedMask null.
        inventory.TryEquip(b);
        inventory.Unequip();
        Assert.Null(told);
        Assert.Null(inventory.EquippedMask);
    }

    [Fact]
    public void MaskBreaksAfterItsLifetimeCountedFromItsOwnEquip()
    {
        // A lifetime of 0.5 s is 25 frames of 0.02 s. Mask a is worn for 15 of them before b
        // replaces it.
        var inventory = Inventory(lifetime: 0.5f);
        var (a, b) = (Mask("a"), Mask("b"));
        inventory.TryEquip(a);
        Frames(15);
        inventory.Unequip();
        inventory.TryEquip(b);

        // a's timer would have broken b at 0.5 s.
        Frames(15);
        // b has been worn for 15 frames (0.3 s) on its own clock, which is still short of 0.5 s.
        Assert.Same(b, inventory.EquippedMask);
        // After 11 more frames b has been worn for 26 × 0.02 = 0.52 s, which is past its lifetime,
        // so it breaks.
        Frames(11);
        Assert.Null(inventory.EquippedMask);
    }

    [Fact]
    public void SecondInventoryDestroysItsOwnObject()
    {
        var first = Inventory();
        var second = Inventory();
        // A frame lets both inventories start. Assert.False on a GameObject reads its implicit
        // bool, which is false once the object is destroyed.
        Frames(1);
        Assert.Same(first, MaskInventory.Instance);
        Assert.False(second.gameObject);
        Assert.True(first.gameObject);
    }

    /// <summary>A player with a melee hitbox one unit ahead, an enemy and a breakable wall inside it.</summary>
    private static (GameObject enemy, GameObject wall, BoxCollider2D hitbox, Animator animator) MeleeScene(MaskDefinition melee)
    {
        var player = Player();
        var hitbox = Make("hitbox", player.transform, 1f);
        var box = Box(hitbox);
        player.AddComponent<Mask2MeleeSkill>().Set("meleeMask", melee).Set("hitbox", hitbox.AddComponent<MeleeHitboxKillOnTouch2D>());
        // The enemy sits 0.2 above the hitbox centre and the wall 0.2 below it, so both 1x1 boxes
        // overlap the 1x1 hitbox one unit right of the player.
        var enemy = Enemy(1f, 0.2f);
        var wall = Make("wall", x: 1f, y: -0.2f, tag: "BreakableWall");
        Box(wall);
        Activate(player, enemy, wall);
        // The animator is the one on the visual child that Player() adds.
        return (enemy, wall, box, player.GetComponentInChildren<Animator>());
    }

    [Fact]
    public void MeleeSwingOpensTheHitboxAfterItsDelayKillingWhatItTouchesOnlyWithTheMeleeMask()
    {
        var inventory = Inventory();
        var melee = Mask("melee");
        var (enemy, wall, hitbox, animator) = MeleeScene(melee);

        // While a mask other than the melee one is worn, J starts no swing: Melee stays false and
        // the enemy survives ten frames.
        inventory.TryEquip(Mask("other"));
        Press(KeyCode.J);
        Frames(10);
        Assert.False(animator.GetBool("Melee"));
        Assert.True(enemy);

        // Unequip comes first because TryEquip refuses while a mask is worn.
        inventory.Unequip();
        inventory.TryEquip(melee);
        // J stays held here, unlike Press, which releases the key on the next frame.
        Host.Keys(KeyCode.J);
        // Two frames in, the swing has started but the hitbox is still disabled, so the kill waits
        // on a delay.
        Frames(2);
        Assert.True(animator.GetBool("Melee"));
        Assert.False(hitbox.enabled);
        // Three frames later the hitbox has opened and destroyed both the enemy and the breakable
        // wall.
        Frames(3);
        Assert.False(enemy);
        Assert.False(wall);
        // Six frames after that the hitbox is disabled again, so it stays open only for part of
        // the swing.
        Frames(6);
        Assert.False(hitbox.enabled);
    }

    [Fact]
    public void MeleeIgnoresTheKeyUntilTheWholeSwingAndLockAreOver()
    {
        var inventory = Inventory();
        var melee = Mask("melee");
        var (_, _, _, animator) = MeleeScene(melee);
        inventory.TryEquip(melee);

        Press(KeyCode.J);
        // The stub animator keeps a trigger true until it is reset. Clearing it here means GetBool
        // later shows only whether a new swing fired.
        animator.ResetTrigger("Melee");
        Frames(15);
        // This J goes down 17 frames after the first press, while the swing and lock still run, so
        // it is ignored.
        Press(KeyCode.J);
        Assert.False(animator.GetBool("Melee"));
        Frames(5);
        // This J goes down 24 frames after the first press. By then swing and lock are over, so a
        // new swing fires.
        Press(KeyCode.J);
        Assert.True(animator.GetBool("Melee"));
    }

    [Fact]
    public void RangedAttackLocksUntilReleasedAndItsHitboxKillsOnlyWhileOpen()
    {
        var inventory = Inventory();
        var ranged = Mask("ranged");
        var player = Player();
        var hitbox = Make("hitbox", player.transform, 2f);
        var box = Box(hitbox);
        hitbox.AddComponent<RangedHitboxKillOnTouch2D>();
        var skill = player.AddComponent<Mask3RangedSkill>().Set("rangedMask", ranged);
        var enemy = Enemy(2f);
        Activate(player, enemy);
        var animator = player.GetComponentInChildren<Animator>();
        inventory.TryEquip(ranged);

        // Each call clears the trigger, presses J and reports whether that press started an
        // attack.
        bool Attacks()
        {
            animator.ResetTrigger("Attack");
            Press(KeyCode.J);
            return animator.GetBool("Attack");
        }

        Assert.True(Attacks());
        // After an attack the skill is locked, so a second press does nothing until something
        // releases the lock.
        Assert.False(Attacks());
        // UnlockAttack releases the lock by hand.
        skill.UnlockAttack();
        Assert.True(Attacks());
        // 28 frames are not enough to lift the lock by time, but after the two frames of the next
        // press it has lapsed, so the press after that attacks.
        Frames(28);
        Assert.False(Attacks());
        Assert.True(Attacks());
        // Taking the mask off and putting it back clears the lock that the last attack set.
        inventory.Unequip();
        inventory.TryEquip(ranged);
        Assert.True(Attacks());

        // None of the attacks above killed the enemy standing in the hitbox. The hitbox opens only
        // through BeginRanged, and EndRanged disables the box again.
        Assert.True(enemy);
        skill.BeginRanged();
        Frames(1);
        Assert.False(enemy);
        skill.EndRanged();
        Assert.False(box.enabled);
    }

    [Fact]
    public void SnowflakeOrbitsWithItsMaskAndDivesAtTheNearestEnemyThenReturns()
    {
        var inventory = Inventory();
        var mask = Mask("snowflake");
        var player = Player();
        var flake = Make("flake", player.transform);
        var sprite = flake.AddComponent<SpriteRenderer>();
        Box(flake, 0.4f, 0.4f);
        var killer = flake.AddComponent<SnowflakeKillEnemiesOnTouch2D>();
        flake.AddComponent<Mask4SnowflakeController>().Set("mask4", mask);
        // A drift of zero keeps the player, which is the orbit centre, where it is.
        player.AddComponent<PlayerController>().SetWorldDrift(Vector2.zero, 0f);
        // far is 4 units from the player and near is 3, so a dive at the nearest enemy must pick
        // near.
        var far = Enemy(0f, -4f);
        var near = Enemy(3f);
        Activate(player, far, near);
        GameObject reported = null;
        killer.OnEnemyKilled += e => reported = e;
        float Distance() => ((Vector2)flake.transform.position - (Vector2)player.transform.position).magnitude;

        // With no mask worn, the flake's sprite is hidden after a frame.
        Frames(1);
        Assert.False(sprite.enabled);
        inventory.TryEquip(mask);
        Frames(1);
        Assert.True(sprite.enabled);
        // The flake moves between frames while keeping 0.6 units from the player, so it is
        // orbiting rather than standing in a slot.
        Vector3 slot = flake.transform.position;
        Frames(1);
        Assert.NotEqual(slot, flake.transform.position);
        Assert.Equal(0.6f, Distance(), 3);

        // J is held here. Within 12 frames the flake has killed near, left far alone and reported
        // near through OnEnemyKilled.
        Host.Keys(KeyCode.J);
        Frames(12);
        Assert.False(near);
        Assert.True(far);
        Assert.Same(near, reported);
        // 12 more frames bring it back into its 0.6 orbit, and it keeps moving there.
        Frames(12);
        Assert.Equal(0.6f, Distance(), 3);
        slot = flake.transform.position;
        Frames(1);
        Assert.NotEqual(slot, flake.transform.position);

        // Unequip hides the sprite at once, with no frame in between.
        inventory.Unequip();
        Assert.False(sprite.enabled);
    }

    [Fact]
    public void PhaseIgnoresWallsFadingAndBlinkingThenLeavesTheWallAndStopsOnMaskChange()
    {
        var inventory = Inventory();
        var mask = Mask("phase");
        var player = Player();
        // A 0.5 s phase is 25 frames, and the blink covers its last 0.2 s, from 0.3 s on.
        player.AddComponent<MaskSkillController>().Set("phaseMask", mask).Set("phaseDuration", 0.5f).Set("blinkLastSeconds", 0.2f);
        var wall = Make("wall", layer: 7);
        Box(wall);
        Activate(player, wall);
        var sprite = player.GetComponentInChildren<SpriteRenderer>();
        inventory.TryEquip(mask);

        // The phase makes the player's layer 6 ignore the wall's layer 7 and fades the sprite to
        // alpha 0.55.
        Press(KeyCode.J);
        Assert.True(Physics2D.GetIgnoreLayerCollision(6, 7));
        Assert.Equal(0.55f, sprite.color.a);
        // 18 frames (0.36 s) after the phase starts, it is inside the last 0.2 s, so alpha toggles
        // between 0.25 and 0.75.
        Frames(16);
        Assert.Contains(sprite.color.a, new[] { 0.25f, 0.75f });
        // 28 frames (0.56 s) are past the 0.5 s phase. Collision is restored, alpha is back to 1,
        // and the player is moved off the wall it overlapped.
        Frames(10);
        Assert.False(Physics2D.GetIgnoreLayerCollision(6, 7));
        Assert.Equal(1f, sprite.color.a);
        // The nearest spot whose 90% box clears the wall is one unit to the right.
        Assert.Equal(new Vector3(1f, 0f, 0f), player.transform.position);

        // The player goes back into the wall and starts a new phase.
        player.transform.position = Vector3.zero;
        Press(KeyCode.J);
        // Taking the mask off ends the phase early, with the same restore and the same move out of
        // the wall.
        inventory.Unequip();
        Assert.False(Physics2D.GetIgnoreLayerCollision(6, 7));
        Assert.Equal(1f, sprite.color.a);
        Assert.Equal(new Vector3(1f, 0f, 0f), player.transform.position);
    }

    [Fact]
    public void MaskOverrideControllerReplacesTheBaseOneWhileWorn()
    {
        var visual = Make("visual");
        var animator = visual.AddComponent<Animator>();
        var baseController = new RuntimeAnimatorController();
        animator.runtimeAnimatorController = baseController;
        visual.AddComponent<MaskAnimatorOverrideApplier>();
        Activate(visual);

        // The inventory comes after the applier, which subscribes on a later frame.
        var inventory = Inventory();
        var mask = Mask("m");
        inventory.TryEquip(mask);
        // After a frame the worn mask's override controller has replaced the base controller.
        Frames(1);
        Assert.Same(mask.overrideController, animator.runtimeAnimatorController);
        // Unequip puts the base controller back with no frame in between.
        inventory.Unequip();
        Assert.Same(baseController, animator.runtimeAnimatorController);
    }

    [Fact]
    public void DropdownSampleShowsBothValuesOrAskForAPick()
    {
        var go = Make("ui");
        var text = go.AddComponent<TMPro.TextMeshProUGUI>();
        var plain = go.AddComponent<TMPro.TMP_Dropdown>();
        var withPlaceholder = go.AddComponent<TMPro.TMP_Dropdown>();
        var sample = go.AddComponent<DropdownSample>()
            .Set("text", text).Set("dropdownWithoutPlaceholder", plain).Set("dropdownWithPlaceholder", withPlaceholder);
        // With both dropdowns picked, the text joins the two values.
        plain.value = 1;
        withPlaceholder.value = 2;

        sample.OnButtonClick();
        Assert.Equal("Selected values:\n1 - 2", text.text);
        // A value of -1 on the placeholder dropdown counts as no pick, so the error text replaces
        // the values.
        withPlaceholder.value = -1;
        sample.OnButtonClick();
        Assert.Equal("Error: Please make a selection", text.text);
    }
}
