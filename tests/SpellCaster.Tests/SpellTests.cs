/*
 * Exercises SpellSystem's slots against wave 1's three golems, which start at 5 health here. Arena
 * starts a run, turns combat on, places the player and updates the camera at that spot. Fly
 * advances only ProjectileSystem, at 60 steps a second, so the golems stay where a test put them
 * while projectile spells travel. Each test checks golem health afterwards to show which golems a
 * spell reached and how hard.
 */
using Microsoft.Xna.Framework;
using SpellCaster.Combat;
using SpellCaster.Core;
using SpellCaster.World;
using Xunit;

namespace SpellCaster.Tests;

public class SpellTests
{
    /// <summary>A running game with wave 1's golems out and the player at (x, z), looking along -Z.</summary>
    private static (SpellGame, SpellSystem, EnemySystem, Player, FpsCamera) Arena(float x, float z)
    {
        var game = Harness.StartPlaying();
        var enemies = Harness.Get<EnemySystem>(game, "_enemies");
        var player = Harness.Get<Player>(game, "_player");
        var camera = Harness.Get<FpsCamera>(game, "_camera");
        enemies.Peaceful = false;
        player.Position = new Vector3(x, 0f, z);
        // The camera is updated here so that its view starts from the new position before any
        // cast.
        camera.Update(player.Position, 0f, 480f / 270f);
        return (game, Harness.Get<SpellSystem>(game, "_spells"), enemies, player, camera);
    }

    /// <summary>Runs the projectiles alone, so the golems stay where the test put them.</summary>
    private static void Fly(SpellGame game, float seconds)
    {
        var projectiles = Harness.Get<ProjectileSystem>(game, "_projectiles");
        // At 1/60 s a step, 1.5 s is about 90 updates.
        for (float t = 0; t < seconds; t += 1 / 60f) projectiles.Update(1 / 60f);
    }

    [Fact]
    public void EachSlotHasItsOwnCooldown_AndTheFallenCannotCast()
    {
        var (game, spells, _, player, camera) = Arena(0f, Level.HalfD + 5f);
        // Disposing the game at the end of the test closes its window before the next test starts
        // one.
        using var _ = game;
        var casts = new List<int>();
        spells.OnCast += (_, slot) => casts.Add(slot);

        spells.Cast(0, camera, player);
        // The second slot 0 cast is refused by that slot's cooldown, while slot 2, with its own
        // timer, still fires.
        spells.Cast(0, camera, player);
        spells.Cast(2, camera, player);
        Assert.Equal(new[] { 0, 2 }, casts);
        // Just after a cast the fraction is near 1, and it falls to 0 as the cooldown runs.
        Assert.True(spells.CooldownFraction(0) > 0.9f);

        spells.Update(0.5f, Harness.Get<InputManager>(game, "_input"), camera, player);
        // After 0.5 s slot 0 is ready again, while slot 2's longer cooldown is still running.
        Assert.Equal(0f, spells.CooldownFraction(0));
        Assert.True(spells.CooldownFraction(2) > 0f);
        spells.Cast(0, camera, player);
        Assert.Equal(new[] { 0, 2, 0 }, casts);

        // Eight hits of 14 exceed full health. The 2 s update lets any slot 4 cooldown run out, so
        // the refused cast comes from the fall alone.
        for (int i = 0; i < 8; i++) player.TakeDamage(14, Vector3.UnitZ);
        spells.Update(2f, Harness.Get<InputManager>(game, "_input"), camera, player);
        spells.Cast(4, camera, player);
        Assert.Equal(new[] { 0, 2, 0 }, casts);
    }

    [Fact]
    public void VerdantSpark_IsAnInstantBeamThatHitsTheGolemInView()
    {
        var (game, spells, enemies, player, camera) = Arena(-9f, 0f);
        using var _ = game;
        // No Fly call is needed here, because the beam's damage lands inside Cast.
        spells.Cast(1, camera, player);
        // Golem 0 stands 5 m straight ahead at (-9, -5); golem 2 at (-9, 3) is behind.
        Assert.Equal(new[] { 4, 5, 5 }, enemies.Enemies.Select(e => e.Health));
    }

    [Fact]
    public void GaleBurst_KnocksBackGolemsInsideItsRing()
    {
        var (game, spells, enemies, player, camera) = Arena(-9f, -3f);
        using var _ = game;
        // From (-9, -3) golem 0 is 2 m away, and the others are farther off.
        spells.Cast(2, camera, player);
        var near = enemies.Enemies[0];
        Assert.Equal(4, near.Health);
        Assert.True(near.Knockback.Z < -5f, "pushed away from the player");
        Assert.Equal(new[] { 5, 5 }, enemies.Enemies.Skip(1).Select(e => e.Health));
    }

    [Fact]
    public void Sunlance_ArcsIntoAGolemAndSplashesTheOnesAroundIt()
    {
        var (game, spells, enemies, player, camera) = Arena(0f, 6f);
        using var _ = game;
        // With these two golems 1.5 m apart, the direct hit takes 3 (5 to 2) and the splash takes
        // 2 (5 to 3); the third golem is left at 5.
        enemies.Enemies[0].Position = new Vector3(0f, 0f, -4f);
        enemies.Enemies[1].Position = new Vector3(1.5f, 0f, -4f);
        spells.Cast(3, camera, player);
        Fly(game, 1.5f);
        Assert.Equal(new[] { 2, 3, 5 }, enemies.Enemies.Select(e => e.Health));
    }

    [Fact]
    public void PollenSwarm_HomesOntoAGolemOffToTheSide()
    {
        var (game, spells, enemies, player, camera) = Arena(0f, 6f);
        using var _ = game;
        // Only one golem is kept, so any mote damage must come from homing onto it.
        enemies.Enemies.RemoveRange(1, enemies.Enemies.Count - 1);
        var golem = enemies.Enemies[0];
        // At (4, 0, 0) the golem is well off to the side of a view along -Z from (0, 6).
        golem.Position = new Vector3(4f, 0f, 0f);
        spells.Cast(4, camera, player);
        Fly(game, 2.5f);
        // Each mote takes one point, so health below 4 means at least two of the six reached the
        // golem.
        Assert.True(golem.Health < 4, $"only {5 - golem.Health} of six motes found the golem");
    }
}
