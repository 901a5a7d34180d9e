using UnityEngine;

/// <summary>
/// Picks a mob's animator controller from the biome at its x position and the current palette.
/// </summary>
public class MobApperance : MonoBehaviour
{
    [SerializeField] private Animator animator;

    private ParallaxBiomeManager2D.PaletteType _appliedPalette;
    private MobVariantLibrary.MobBiome _appliedBiome;
    private bool _hasApplied;

    private void Awake()
    {
        if (!animator)
            animator = GetComponentInChildren<Animator>();

        if (!animator)
            Debug.LogError(name + ": Animator not found (MobAppearance2D).");
    }

    /// <summary>
    /// Chooses the controller by the mob biome at worldX and the palette, and sets runtimeAnimatorController.
    /// </summary>
    public void Apply(MobVariantLibrary lib, float worldX, ParallaxBiomeManager2D.PaletteType palette)
    {
        if (!lib || !animator) return;

        var mobBiome = lib.GetMobBiomeForX(worldX);

        // Nothing to do when the biome and palette are the ones already applied.
        if (_hasApplied && mobBiome == _appliedBiome && palette == _appliedPalette)
            return;

        var controller = lib.GetController(mobBiome, palette);
        // If no controller exists for that pair, the old one stays in place but the pair is still
        // recorded as applied.
        if (controller)
            animator.runtimeAnimatorController = controller;

        _appliedBiome = mobBiome;
        _appliedPalette = palette;
        _hasApplied = true;
    }

    /// <summary>
    /// Day/night sync: re-applies using the biome that was already applied at spawn.
    /// </summary>
    public void ApplyPaletteOnly(MobVariantLibrary lib, ParallaxBiomeManager2D.PaletteType palette)
    {
        if (!lib || !animator) return;
        // Does nothing until Apply has run once, because it needs the biome recorded at spawn.
        if (!_hasApplied) return;

        var controller = lib.GetController(_appliedBiome, palette);
        if (controller)
            animator.runtimeAnimatorController = controller;

        _appliedPalette = palette;
    }
}
