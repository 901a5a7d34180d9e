/*
 * Checks the systems that move the world around the player: the drift ramp with its camera turns,
 * the scrolling camera that kills a player left behind, the parallax background with its biome
 * columns and palette switch, mob looks chosen by biome and palette, and the chase mob. Tests
 * build scenes with the SceneTest helpers and with the Backgrounds, Mob and StillPlayer builders
 * defined here. They step frames of 0.02 s and compare positions, states and animator values with
 * numbers worked out from the settings they pass in.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Biome = ParallaxBiomeManager2D.BiomeState;

public class WorldTests : SceneTest
{
    [Fact]
    public void DriftRampsToTheEndSpeedAndReachesThePlayerWhileTheCameraTurnsToAnotherQuarter()
    {
        var camera = MainCamera();
        var player = Player();
        player.AddComponent<PlayerController>();
        var managers = Make("managers");
        // The drift ramps over 1 s to a speed of 4. Turns come every 0.3 s (15 frames), and each
        // turn lasts 0.1 s (5 frames).
        var gravity = managers.AddComponent<GravityManager>().Set("totalDuration", 1f).Set("endDriftSpeed", 4f)
            .Set("minTime", 0.3f).Set("maxTime", 0.3f).Set("rotateDuration", 0.1f);
        Activate(camera, player, managers);

        // 25 frames are half of the 1 s ramp, and the speed there is 3.
        Frames(25);
        Assert.Equal(3f, gravity.DriftSpeed, 3);

        // A turn every 0.3 s: a turn that kept the quarter would leave the camera still for two.
        for (int turn = 0; turn < 12; turn++)
        {
            float settled = camera.transform.eulerAngles.z;
            // This waits until the camera angle leaves its settled value. A wait of more than 16
            // frames, just over one 15-frame interval, means no turn happened.
            for (int waited = 0; camera.transform.eulerAngles.z == settled; waited++)
            {
                Assert.True(waited < 17, "no turn within one interval");
                Frames(1);
            }
            // Six frames (0.12 s) outlast the 0.1 s turn, so the angle has settled on a whole
            // quarter.
            Frames(6);
            Assert.Contains(camera.transform.eulerAngles.z, new[] { 0f, 90f, 180f, 270f });
        }
        // Twelve turns take well past the 1 s ramp, so the drift holds at 4. The player, with no
        // input, moves at exactly that drift along x.
        Assert.Equal(4f, gravity.DriftSpeed);
        Assert.Equal(new Vector2(4f, 0f), player.GetComponent<Rigidbody2D>().linearVelocity);
    }

    [Fact]
    public void CameraScrollsAtDriftSpeedAndKillsAPlayerLeftBehindOnce()
    {
        var player = Player(y: 2f);
        player.AddComponent<PlayerController>();
        var camera = MainCamera();
        var runner = camera.AddComponent<RunnerCameraController>().Set("player", player.transform);
        var managers = Make("managers");
        runner.Set("gravityManager", managers.AddComponent<GravityManager>());
        managers.AddComponent<PlayerDeathManager>();
        Activate(player, camera, managers);
        var gravity = managers.GetComponent<GravityManager>();

        // Ten frames let the camera settle into its scroll before a single step is measured.
        Frames(10);
        float x = camera.transform.position.x;
        Frames(1);
        // One frame moves the camera by the drift speed × 0.02 s along x, while it holds y 4.5 and
        // z −10 in this setup.
        Assert.Equal(new Vector3(x + gravity.DriftSpeed * 0.02f, 4.5f, -10f), camera.transform.position);

        // Holding left moves the player 5 slower than the drift, so it falls behind the camera.
        Host.Keys(KeyCode.LeftArrow);
        Frames(60);
        Assert.True(player.activeSelf);
        Frames(10);
        // Between 60 and 70 frames the player is left too far behind. It is deactivated and
        // Time.timeScale drops to 0.
        Assert.False(player.activeSelf);
        Assert.Equal(0f, Time.timeScale);

        // Dead, the camera neither moves nor kills again.
        Time.timeScale = 1f;
        player.SetActive(true);
        x = camera.transform.position.x;
        Frames(5);
        Assert.True(player.activeSelf);
        Assert.Equal(x, camera.transform.position.x);
    }

    /// <summary>Tiles five wide unless told, with no overlap; biome runs of exactly two columns
    /// each.</summary>
    private static (ParallaxBiomeManager2D, ParallaxBiomeManager2D.Layer) Backgrounds(float paletteADuration = 60f, float tileWidth = 5f)
    {
        // With no overlap, neighbouring tiles sit exactly one tile width apart.
        var layer = new ParallaxBiomeManager2D.Layer { overlap = 0f };
        // One prefab is made per biome slot and palette, such as forestPrefabA. The sprite size
        // sets the tile width.
        foreach (string slot in new[] { "forest", "caveEnter", "cave", "caveExit" })
        {
            foreach (string palette in new[] { "A", "B" })
            {
                var prefab = new GameObject(slot + palette);
                prefab.AddComponent<SpriteRenderer>().size = new Vector2(tileWidth, 1f);
                layer.Set(slot + "Prefab" + palette, prefab);
            }
        }
        var go = Make("backgrounds");
        // Both distance ranges are fixed at 10, which is two 5-wide columns per biome.
        var manager = go.AddComponent<ParallaxBiomeManager2D>()
            .Set("layers", new[] { layer })
            .Set("forestDistanceRange", new Vector2(10f, 10f))
            .Set("caveDistanceRange", new Vector2(10f, 10f))
            .Set("transitionColumnsMax", 2)
            .Set("paletteADuration", paletteADuration);
        Activate(go);
        return (manager, layer);
    }

    /// <summary>
    /// Positions are rounded to 3 decimals so the float sums compare exactly.
    /// </summary>
    private static float[] TileXs(ParallaxBiomeManager2D.Layer layer) =>
        layer.tiles.Select(t => (float)System.Math.Round(t.position.x, 3)).ToArray();

    [Fact]
    public void TilesAreCentredOnTheCameraScrollByTheParallaxShareAndRecycleAhead()
    {
        var camera = MainCamera();
        Activate(camera);
        var (_, layer) = Backgrounds();
        // Five tiles, 5 apart, are centred on the camera at 0.
        Assert.Equal(new[] { -10f, -5f, 0f, 5f, 10f }, TileXs(layer));

        camera.transform.position = new Vector3(1f, 0f);
        Frames(1);
        // Moving the camera 1 unit moves each tile 0.3, so this layer follows 30% of the camera's
        // travel.
        Assert.Equal(new[] { -9.7f, -4.7f, 0.3f, 5.3f, 10.3f }, TileXs(layer));

        var leftBehind = layer.tiles[0];
        // At camera x 21 the shift is 0.3 × 21 = 6.3. Tiles left behind are destroyed and the row
        // is extended ahead in 5-unit steps, giving a row centred on 21.3.
        camera.transform.position = new Vector3(21f, 0f);
        Frames(1);
        Assert.Equal(new[] { 11.3f, 16.3f, 21.3f, 26.3f, 31.3f }, TileXs(layer));
        Assert.False(leftBehind);
        var kept = layer.tiles.ToArray();
        // With the camera still, another frame keeps the same tile objects in the same places.
        Frames(1);
        Assert.Equal(kept, layer.tiles);
        Assert.Equal(new[] { 11.3f, 16.3f, 21.3f, 26.3f, 31.3f }, TileXs(layer));

        // Tiles each one view wide are not sent from end to end every frame either.
        var (_, wide) = Backgrounds(tileWidth: 2f * 5f * 16f / 9f);
        Frames(1);
        kept = wide.tiles.ToArray();
        Frames(2);
        Assert.Equal(kept, wide.tiles);
    }

    [Fact]
    public void BiomesRunInOrderAlongTheColumnsAndTilesFollowThem()
    {
        Activate(MainCamera());
        var (manager, layer) = Backgrounds();

        // The columns start two screen half-widths left of the camera, at column -4; left of it
        // they read as Forest.
        var expected = new[] { Biome.Forest, Biome.Forest, Biome.CaveEnter, Biome.CaveEnter, Biome.Cave, Biome.Cave,
            Biome.CaveExit, Biome.CaveExit, Biome.Forest, Biome.Forest, Biome.CaveEnter };
        // Column c spans c×5 to c×5+5. Sampling its middle at c×5+2.5 reads the biomes of columns
        // −4 to 6.
        Assert.Equal(expected, Enumerable.Range(-4, expected.Length).Select(c => manager.GetBiomeForX(c * 5f + 2.5f)));
        // 0 is a column boundary: −0.5 falls in column −1 and 0.5 in column 0.
        Assert.Equal(Biome.CaveEnter, manager.GetBiomeForX(-0.5f));
        Assert.Equal(Biome.Cave, manager.GetBiomeForX(0.5f));
        // A point far left of the first column reads Forest.
        Assert.Equal(Biome.Forest, manager.GetBiomeForX(-100f));
        // The tiles at x −10, −5, 0, 5 and 10 take the biomes of columns −2 to 2, using palette A.
        Assert.Equal(new[] { "caveEnterA(Clone)", "caveEnterA(Clone)", "caveA(Clone)", "caveA(Clone)", "caveExitA(Clone)" },
            layer.tiles.Select(t => t.name));
    }

    [Fact]
    public void PaletteSwitchesAfterItsDurationReplacingTheTilesAndTellingListeners()
    {
        Activate(MainCamera());
        // Palette A lasts 0.1 s, which is 5 frames.
        var (manager, layer) = Backgrounds(paletteADuration: 0.1f);
        var first = layer.tiles[0];
        ParallaxBiomeManager2D.PaletteType? told = null;
        System.Action<ParallaxBiomeManager2D.PaletteType> listener = p => told = p;
        ParallaxBiomeManager2D.OnPaletteChanged += listener;
        try
        {
            // After 4 frames (0.08 s), palette A is still in use.
            Frames(4);
            Assert.Null(told);
            // By 6 frames the palette is B and listeners have been told.
            Frames(2);
            Assert.Equal(ParallaxBiomeManager2D.PaletteType.B, told);
            Assert.Equal(ParallaxBiomeManager2D.PaletteType.B, manager.CurrentPalette);
            Assert.Equal("caveEnterB(Clone)", layer.tiles[0].name);
            // The tiles are swapped for their B prefabs in the same positions, and the old ones
            // are destroyed.
            Assert.Equal(new[] { -10f, -5f, 0f, 5f, 10f }, TileXs(layer));
            Assert.False(first);
        }
        finally
        {
            // OnPaletteChanged is static, so the listener is removed even when an assert fails.
            // Otherwise later tests would still run it.
            ParallaxBiomeManager2D.OnPaletteChanged -= listener;
        }
    }

    [Fact]
    public void MobAppearanceFollowsTheBiomeAtItsSpawnAndThePalette()
    {
        Activate(MainCamera());
        Backgrounds();
        var library = Make("library").AddComponent<MobVariantLibrary>();
        library.forestA = new RuntimeAnimatorController();
        library.forestB = new RuntimeAnimatorController();
        library.caveA = new RuntimeAnimatorController();
        library.caveB = new RuntimeAnimatorController();
        var mob = Make("mob");
        var animator = mob.AddComponent<Animator>();
        var looks = mob.AddComponent<MobApperance>();
        Activate(library.gameObject, mob);

        // x −2.5 lies in column −1, CaveEnter, which takes the cave look, here in palette B.
        looks.Apply(library, -2.5f, ParallaxBiomeManager2D.PaletteType.B);
        Assert.Same(library.caveB, animator.runtimeAnimatorController);
        // Only the palette changes, so the mob keeps the cave look and switches to A.
        looks.ApplyPaletteOnly(library, ParallaxBiomeManager2D.PaletteType.A);
        Assert.Same(library.caveA, animator.runtimeAnimatorController);
        // x −12.5 lies in column −3, Forest.
        looks.Apply(library, -12.5f, ParallaxBiomeManager2D.PaletteType.A);
        Assert.Same(library.forestA, animator.runtimeAnimatorController);
    }

    private static (GameObject, Animator) Mob(float x)
    {
        var mob = Make("mob", x: x, tag: "Enemy");
        mob.AddComponent<Rigidbody2D>();
        // The mob's own trigger box is the kill trigger.
        mob.AddComponent<SimpleChaseMob2D>().Set("killTrigger", Box(mob, 1f, 1f, true));
        var visual = Make("visual", mob.transform);
        var animator = visual.AddComponent<Animator>();
        Activate(mob);
        return (mob, animator);
    }

    /// <summary>A player that stays where it is put, and the manager that ends the run.</summary>
    private static GameObject StillPlayer()
    {
        var player = Player();
        player.AddComponent<PlayerController>().SetWorldDrift(Vector2.zero, 0f);
        player.AddComponent<DashController>();
        var death = Make("death");
        death.AddComponent<PlayerDeathManager>();
        Activate(player, death);
        return player;
    }

    [Fact]
    public void MobNoticesThePlayerInRangeChasesAndGoesIdleAfterLosingSight()
    {
        var player = StillPlayer();
        var (mob, animator) = Mob(6f);
        // At 6 units away the player is out of range, so State stays 0.
        Frames(2);
        Assert.Equal(0, animator.GetInteger("State"));

        // At 4 units away the mob notices the player, and State becomes 1 within a frame.
        player.transform.position = new Vector3(2f, 0f);
        Frames(1);
        Assert.Equal(1, animator.GetInteger("State"));
        // Within 18 more frames the mob moves on to chasing, State 2.
        Frames(18);
        Assert.Equal(2, animator.GetInteger("State"));
        // The position matches 2.2 units/s over 0.2 s, which is 10 frames of chase towards the
        // player.
        Frames(10);
        Assert.Equal(6f - 2.2f * 0.2f, mob.transform.position.x, 3);

        // After 29 frames out of sight the mob still chases. Within 2 more frames, about 0.6 s in
        // all, it goes idle.
        player.transform.position = new Vector3(-30f, 0f);
        Frames(29);
        Assert.Equal(2, animator.GetInteger("State"));
        Frames(2);
        Assert.Equal(0, animator.GetInteger("State"));
    }

    [Fact]
    public void MobTouchKillsThePlayerUnlessThePlayerIsDashingWhenTheMobDies()
    {
        var player = StillPlayer();
        var (dashedMob, _) = Mob(20f);
        var (killer, _) = Mob(-20f);
        Frames(1);

        // The player dashes onto the mob at x 20 during the next frame.
        player.GetComponent<DashController>().TryDash();
        player.transform.position = dashedMob.transform.position;
        // Touched by the dashing player, the mob is destroyed and the player lives.
        Frames(1);
        Assert.False(dashedMob);
        Assert.True(player.activeSelf);

        // Ten more frames (11 since TryDash, 0.22 s) put the 0.12 s dash well behind.
        Frames(10);
        player.transform.position = killer.transform.position;
        // Touched without a dash, the mob survives. The player is deactivated and time stops.
        Frames(1);
        Assert.True(killer);
        Assert.False(player.activeSelf);
        Assert.Equal(0f, Time.timeScale);
    }
}
