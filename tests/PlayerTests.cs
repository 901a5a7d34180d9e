/*
 * Checks how the player moves, dashes, kills by touch and places its facing-dependent hitbox, each
 * on a scene built by SceneTest. Tests hold or press arrow keys, advance frames of 0.02 s, and
 * read the body's velocity, animator parameters and transforms. No GravityManager is present in
 * these scenes, so the velocities below show a drift of (2, 0) added to the input.
 */
using UnityEngine;
using Xunit;

public class PlayerTests : SceneTest
{
    [Fact]
    public void DriftPlusHeldInputSetsVelocityFacingAndAnimator()
    {
        var player = Player();
        var controller = player.AddComponent<PlayerController>();
        Activate(player);
        var body = player.GetComponent<Rigidbody2D>();
        var animator = player.GetComponentInChildren<Animator>();

        // Holding right adds a move speed of 5 to the drift, giving 2 + 5 = 7 on x. Speed reports
        // only the 5 from input, and facing right sets flipX on the visual.
        Host.Keys(KeyCode.RightArrow);
        Frames(2);
        Assert.Equal(new Vector2(7f, 0f), body.linearVelocity);
        Assert.Equal(1, controller.DesiredScreenFacing);
        Assert.True(player.GetComponentInChildren<SpriteRenderer>().flipX);
        Assert.Equal(5f, animator.GetFloat("Speed"));
        Assert.True(animator.GetBool("IsMoving"));

        // Inside the threshold the facing stays as it was.
        Host.Keys();
        Frames(2);
        // With no keys held, only the drift of 2 remains, and IsMoving turns false.
        Assert.Equal(new Vector2(2f, 0f), body.linearVelocity);
        Assert.Equal(1, controller.DesiredScreenFacing);
        Assert.False(animator.GetBool("IsMoving"));

        // Holding left gives 2 − 5 = −3 on x and turns the facing to −1.
        Host.Keys(KeyCode.LeftArrow);
        Frames(2);
        Assert.Equal(new Vector2(-3f, 0f), body.linearVelocity);
        Assert.Equal(-1, controller.DesiredScreenFacing);
    }

    [Fact]
    public void DashOverridesVelocityTowardsLastInputForItsWindowAndKeepsItsCooldown()
    {
        var player = Player();
        player.AddComponent<PlayerController>();
        var dash = player.AddComponent<DashController>();
        Activate(player);
        var body = player.GetComponent<Rigidbody2D>();

        // Press releases the up key again. The dash still takes up as the last input direction.
        Press(KeyCode.UpArrow);
        Assert.True(dash.TryDash());
        Assert.False(dash.TryDash());
        // The dash sets the velocity to (0, 14), straight up, in place of the drift.
        Frames(1);
        Assert.Equal(new Vector2(0f, 14f), body.linearVelocity);
        Assert.True(dash.IsDashing);
        Assert.True(player.GetComponentInChildren<Animator>().GetBool("Dash"));

        // The window ends after 0.12 s, but the cooldown counts 0.35 s from the dash's start.
        Frames(7);
        Assert.False(dash.IsDashing);
        Assert.Equal(new Vector2(2f, 0f), body.linearVelocity);
        // 8 frames (0.16 s) after TryDash, the 0.12 s window is over and the drift returns, but
        // the 0.35 s cooldown still refuses a dash.
        Assert.False(dash.TryDash());
        // 18 frames make 0.36 s, past the cooldown.
        Frames(10);
        Assert.True(dash.TryDash());
    }

    [Fact]
    public void DashKillsEnemiesAndBreaksWallsItTouchesOnlyWhileDashing()
    {
        // The player starts at (0, −5), away from both the enemy at (3, 0) and the wall at (3, 3),
        // which are too far apart for a 1x1 box to touch both at once.
        var player = Player(y: -5f);
        var dash = player.AddComponent<DashController>();
        player.AddComponent<DashKillOnTouch>();
        var enemy = Enemy(3f);
        enemy.AddComponent<EnemyDeath>();
        var wall = Make("wall", x: 3f, y: 3f, tag: "BreakableWall");
        Box(wall);
        Activate(player, enemy, wall);

        // Each visit takes one frame. Three frames (0.06 s) fit inside the 0.12 s dash window.
        void TouchBoth()
        {
            foreach (var target in new[] { enemy, wall, player })
            {
                player.transform.position = target == player ? new Vector3(0f, -5f) : target.transform.position;
                Frames(1);
            }
        }

        TouchBoth();
        Assert.True(enemy);
        Assert.True(wall);

        // Only while the dash runs do the same touches destroy the enemy and the breakable wall.
        dash.TryDash();
        TouchBoth();
        Assert.False(enemy);
        Assert.False(wall);
    }

    [Fact]
    public void HitboxTakesTheAnchorPoseOfThePlayersFacing()
    {
        var player = Player();
        player.AddComponent<PlayerController>();
        var right = Make("right", player.transform, 1f);
        var left = Make("left", player.transform, -1f, 0.5f);
        left.transform.localRotation = Quaternion.Euler(0f, 0f, 180f);
        left.transform.localScale = new Vector3(2f, 1f, 1f);
        var hitbox = Make("hitbox", player.transform);
        // The hitbox and both anchors are children of the player, so copying an anchor's local
        // pose places the hitbox where that anchor is.
        hitbox.AddComponent<HitboxSnapToFacingAnchor2D>().Set("anchorRight", right.transform).Set("anchorLeft", left.transform);
        Activate(player);

        // The player starts facing left.
        Frames(1);
        Assert.Equal(new Vector3(-1f, 0.5f, 0f), hitbox.transform.localPosition);
        Assert.Equal(180f, hitbox.transform.eulerAngles.z);
        Assert.Equal(new Vector3(2f, 1f, 1f), hitbox.transform.localScale);

        // One frame of holding right turns the facing, and the hitbox takes the right anchor's
        // pose: position (1, 0), no rotation, unit scale.
        Host.Keys(KeyCode.RightArrow);
        Frames(1);
        Assert.Equal(new Vector3(1f, 0f, 0f), hitbox.transform.localPosition);
        Assert.Equal(0f, hitbox.transform.eulerAngles.z);
        Assert.Equal(Vector3.one, hitbox.transform.localScale);
    }
}
