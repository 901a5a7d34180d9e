/*
 * Chooses mob visuals from where the mob spawns. A world X maps to a forest or cave mob set
 * through the background's biome columns, and that set plus the current palette selects one of
 * four animator controllers.
 */
using UnityEngine;

public class MobVariantLibrary : MonoBehaviour
{
    public enum MobBiome { Forest, Cave }

    [Header("Animator Controllers (same state machine, different clips/sprites)")]
    public RuntimeAnimatorController forestA;
    public RuntimeAnimatorController forestB;
    public RuntimeAnimatorController caveA;
    public RuntimeAnimatorController caveB;

    public MobBiome GetMobBiomeForX(float worldX)
    {
        // With no background manager in the scene, every position counts as forest.
        if (ParallaxBiomeManager2D.Instance == null) return MobBiome.Forest;
        var b = ParallaxBiomeManager2D.Instance.GetBiomeForX(worldX);

        // Forest => Forest mobs. CaveEnter/Cave/CaveExit => Cave mobs.
        return (b != ParallaxBiomeManager2D.BiomeState.Forest) ? MobBiome.Cave : MobBiome.Forest;
    }

    public RuntimeAnimatorController GetController(MobBiome biome, ParallaxBiomeManager2D.PaletteType palette)
    {
        // Any palette other than A uses the B controllers.
        bool isA = (palette == ParallaxBiomeManager2D.PaletteType.A);

        if (biome == MobBiome.Forest)
            return isA ? forestA : forestB;

        return isA ? caveA : caveB;
    }
}
