/*
 * Tests Player's health rules on a run begun by Harness.StartPlaying: damage, knockback, death and
 * respawn, and timed regeneration, plus SaveSystem's round trip. Player.Update is called directly
 * with a chosen dt, so timings are exact and not tied to frames. Only the death test runs a game
 * frame, to see the renderer's DamageFlash set.
 */
using Microsoft.Xna.Framework;
using SpellCaster.Combat;
using SpellCaster.Core;
using SpellCaster.Rendering;
using SpellCaster.World;
using Xunit;

namespace SpellCaster.Tests;

public class PlayerTests
{
    [Fact]
    public void Hits_CostHealthWithKnockback_DeathTurnsTheViewRed_ThenRespawnCalmsTheHall()
    {
        using var game = Harness.StartPlaying();
        var player = Harness.Get<Player>(game, "_player");
        var enemies = Harness.Get<EnemySystem>(game, "_enemies");
        var input = Harness.Get<InputManager>(game, "_input");
        var camera = Harness.Get<FpsCamera>(game, "_camera");
        var level = Harness.Get<Level>(game, "_level");
        player.Position = new Vector3(0f, 0f, 4f);
        // Peaceful is turned off first so that the respawn turning it back on can be seen.
        enemies.Peaceful = false;

        // One 14-point hit takes 100 down to 86, and the flash starts at full strength.
        player.TakeDamage(14, Vector3.UnitX);
        Assert.Equal(86, player.Health);
        Assert.Equal(1f, player.DamageFlash);
        player.Update(0.1f, input, camera);
        Assert.True(player.Position.X > 0.1f, "knocked back along the hit");

        // Seven more hits take 98 off the remaining 86, so the player falls.
        for (int i = 0; i < 7; i++) player.TakeDamage(14, Vector3.UnitX);
        Assert.False(player.Alive);
        game.RunOneFrame();
        Assert.True(Harness.Get<PixelRenderer>(game, "_pixel").DamageFlash >= 0.35f);

        // A hit on the fallen does not restart the 2.5 s before the respawn.
        player.Update(1.5f, input, camera);
        player.TakeDamage(14, Vector3.UnitX);
        player.Update(1.1f, input, camera);
        Assert.Equal(Player.MaxHealth, player.Health);
        Assert.Equal(level.PlayerSpawn, player.Position);
        Assert.True(enemies.Peaceful);
        Assert.Empty(enemies.Enemies);
    }

    [Fact]
    public void Health_RegeneratesOnlyAfterFourQuietSeconds()
    {
        using var game = Harness.StartPlaying();
        var player = Harness.Get<Player>(game, "_player");
        var input = Harness.Get<InputManager>(game, "_input");
        var camera = Harness.Get<FpsCamera>(game, "_camera");

        // A zero direction gives a hit with no knockback.
        player.TakeDamage(14, Vector3.Zero);
        player.Update(3.9f, input, camera);
        Assert.Equal(86, player.Health);
        // At 3.9 s nothing has healed. One point comes back by 4.1 s, none more by 4.3 s and
        // another by 4.5 s, so healing runs slower than one point per 0.2 s step.
        player.Update(0.2f, input, camera);
        Assert.Equal(87, player.Health);
        player.Update(0.2f, input, camera);
        Assert.Equal(87, player.Health);
        player.Update(0.2f, input, camera);
        Assert.Equal(88, player.Health);
    }

    [Fact]
    public void Save_RoundTripsWaveAndFullscreen_AndFallsBackOnABrokenFile()
    {
        var home = Harness.NewSaveHome(saveJson: null);
        Assert.False(SaveSystem.Exists);
        // With no file, Exists is false and Load gives wave 1 with fullscreen on.
        Assert.Equal((1, true), (SaveSystem.Load().Wave, SaveSystem.Load().Fullscreen));

        SaveSystem.Save(new SaveData { Wave = 5, Fullscreen = false });
        Assert.True(SaveSystem.Exists);
        Assert.Equal((5, false), (SaveSystem.Load().Wave, SaveSystem.Load().Fullscreen));

        // On unreadable JSON, Load falls back to wave 1 and does not throw.
        File.WriteAllText(Path.Combine(home, "Veldetor", "SpellCaster", "save.json"), "{ not json");
        Assert.Equal(1, SaveSystem.Load().Wave);
    }
}
