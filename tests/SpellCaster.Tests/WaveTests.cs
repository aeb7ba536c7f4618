/*
 * Drives the enemy system of a started game directly, moving the player by hand, to check wave
 * arming and size, golem sight and melee timing, and the clear, save and delay before the next
 * wave.
 */
using Microsoft.Xna.Framework;
using SpellCaster.Combat;
using SpellCaster.Core;
using Xunit;

namespace SpellCaster.Tests;

public class WaveTests
{
    [Fact]
    public void SteppingIntoTheHall_ArmsAWaveOfTwoPlusTheWaveNumber()
    {
        using var game = Harness.StartPlaying();
        var enemies = Harness.Get<EnemySystem>(game, "_enemies");
        var player = Harness.Get<Player>(game, "_player");

        game.RunOneFrame();
        Assert.True(enemies.Peaceful);

        // Standing at z 8.5 arms wave 1, which gives 2 plus 1 golems.
        player.Position = new Vector3(0f, 0f, 8.5f);
        game.RunOneFrame();
        Assert.False(enemies.Peaceful);
        Assert.Equal(3, enemies.Enemies.Count);
        Assert.Equal(1, enemies.WaveNumber);

        // Raising the start wave and arming again rebuilds the wave at once, so 2 plus 9 gives 11
        // golems.
        enemies.StartWave = 9;
        enemies.Peaceful = false;
        Assert.Equal(11, enemies.Enemies.Count);

        // Every golem that sees the player in the courtyard walks toward it: no spawn lies in a collider.
        var spawns = enemies.Enemies.Select(e => e.Position).ToArray();
        player.Position = new Vector3(0f, 0f, 12f);
        // From z 12 only two golems see the player, and ten frames is enough for each of them to
        // leave its spawn.
        for (int frame = 0; frame < 10; frame++)
            enemies.Update(1 / 60f, player);
        var chasers = enemies.Enemies.Where(e => e.State == EnemyState.Chase).ToArray();
        Assert.Equal(2, chasers.Length);
        Assert.All(chasers, e => Assert.NotEqual(spawns[enemies.Enemies.IndexOf(e)], e.Position));
    }

    [Fact]
    public void Golems_ChaseWithinSight_AndStrikeInMeleeOncePerCooldown()
    {
        using var game = Harness.StartPlaying();
        var enemies = Harness.Get<EnemySystem>(game, "_enemies");
        var player = Harness.Get<Player>(game, "_player");
        enemies.Peaceful = false;
        // Golems spawn at (-9,-5), (9,-5) and (-9,3): 1.5 m, 18 m and 6.5 m away.
        player.Position = new Vector3(-9f, 0f, -3.5f);

        // Sight reaches 6.5 m but not 18 m, so the first and third golems chase, and only the
        // first, at 1.5 m, strikes at once for 14.
        enemies.Update(1 / 60f, player);
        Assert.Equal(new[] { EnemyState.Chase, EnemyState.Idle, EnemyState.Chase }, enemies.Enemies.Select(e => e.State));
        Assert.Equal(Player.MaxHealth - 14, player.Health);

        // The cooldown blocks a hit on the next frame, and exactly one more strike lands in the
        // following 80 frames.
        enemies.Update(1 / 60f, player);
        Assert.Equal(Player.MaxHealth - 14, player.Health);
        for (int frame = 0; frame < 80; frame++)
            enemies.Update(1 / 60f, player);
        Assert.Equal(Player.MaxHealth - 28, player.Health);
    }

    [Fact]
    public void KillingEveryGolem_SavesTheNextWave_WhichComesThreeSecondsLater()
    {
        using var game = Harness.StartPlaying();
        var enemies = Harness.Get<EnemySystem>(game, "_enemies");
        var player = Harness.Get<Player>(game, "_player");
        var cleared = new List<int>();
        enemies.OnWaveCleared += cleared.Add;
        enemies.Peaceful = false;

        // Five damage kills each golem, and Damage returns false for one that is already dead.
        foreach (var golem in enemies.Enemies)
            Assert.True(enemies.Damage(golem, 5, Vector3.UnitX, 1f));
        Assert.False(enemies.Damage(enemies.Enemies[0], 5, Vector3.UnitX, 1f));

        // After 0.8 s the bodies are gone, the event reports wave 2 and the save already holds it.
        enemies.Update(0.8f, player);
        Assert.Empty(enemies.Enemies);
        Assert.Equal(new[] { 2 }, cleared);
        Assert.Equal(2, SaveSystem.Load().Wave);

        // At 2.8 s the next wave is still due, but 0.3 s more brings 2 plus 2 golems without a
        // second event.
        enemies.Update(2.0f, player);
        Assert.Empty(enemies.Enemies);
        enemies.Update(0.3f, player);
        Assert.Equal(2, enemies.WaveNumber);
        Assert.Equal(4, enemies.Enemies.Count);
        Assert.Equal(new[] { 2 }, cleared);
    }
}
