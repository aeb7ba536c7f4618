/*
 * Checks Level's collision in a game started by Harness. Walk feeds MoveWithCollision 5 cm steps
 * along one heading, and each case asserts where the player's box comes to rest. A second test
 * probes SphereBlocked at the bounds, the floor, the hall ceiling, the open courtyard and a
 * collider. Both tests read the private _level field, so the game must have run its first frame
 * before they do.
 */
using Microsoft.Xna.Framework;
using SpellCaster.World;
using Xunit;

namespace SpellCaster.Tests;

public class LevelTests
{
    /// <summary>
    /// Half-extents of the player's box. X is also taken off each face below, because the box's
    /// centre stops half a width short of the face it touches.
    /// </summary>
    private static readonly Vector3 PlayerHalf = new(0.35f, 0.85f, 0.35f);

    /// <summary>Walks in small steps, as Player.Update does each frame.</summary>
    private static Vector3 Walk(Level level, Vector3 from, Vector3 direction, float metres)
    {
        // The step is 0.05 m, so 14 m takes about 280 calls; the last step may carry the walk a
        // little past metres.
        for (float done = 0; done < metres; done += 0.05f)
            from = level.MoveWithCollision(from, direction * 0.05f, PlayerHalf);
        return from;
    }

    [Fact]
    public void Walking_IsStoppedByWallsAndProps_ButPassesTheDoor()
    {
        using var game = Harness.Start();
        var level = Harness.Get<Level>(game, "_level");

        // Walking 14 m along -Z from the spawn ends at Z ≈ 0, to one decimal, so the doorway lets
        // the box through the wall.
        var throughDoor = Walk(level, level.PlayerSpawn, -Vector3.UnitZ, 14f);
        Assert.Equal(0f, throughDoor.Z, 1);

        // (start x, z; heading; the collider face the player's box comes to rest against)
        var cases = new (float X, float Z, Vector3 Heading, float Face, string What)[]
        {
            (0f, -3f, -Vector3.UnitX, -Level.HalfW, "side wall"),
            (0f, 0f, -Vector3.UnitX, -9.9f, "planter"),
            (6.5f, 1f, Vector3.UnitZ, 3.85f, "pillar"),
            (0f, 12f, Vector3.UnitX, Level.HalfW - 0.9f, "hedge"),
            (0f, 14f, Vector3.UnitX, 8.65f, "tree"),
            (6f, 13f, Vector3.UnitZ, Level.HalfD + 8.4f, "pond"),
            (-2f, Level.HalfD + 12f, Vector3.UnitX, 1f, "bench"),
        };
        foreach (var (x, z, heading, face, what) in cases)
        {
            var end = Walk(level, new Vector3(x, 0f, z), heading, 20f);
            // Projecting onto the heading lets one check serve both directions. For the side wall
            // heading -X, limit = -HalfW · -1 - 0.35 = HalfW - 0.35, and reached is -end.X; the
            // box must stop within 0.1 m of that and never pass it.
            float reached = Vector3.Dot(end, heading), limit = face * Vector3.Dot(Vector3.One, heading) - PlayerHalf.X;
            Assert.True(reached <= limit && reached > limit - 0.1f, $"{what}: stopped at {end}");
        }
    }

    [Fact]
    public void SphereBlocked_ByBoundsFloorHallCeilingAndColliders()
    {
        using var game = Harness.Start();
        var level = Harness.Get<Level>(game, "_level");

        Assert.False(level.SphereBlocked(new Vector3(0f, 2f, 0f), 0.15f));
        Assert.True(level.SphereBlocked(new Vector3(Level.HalfW, 2f, 0f), 0.15f));
        Assert.True(level.SphereBlocked(new Vector3(0f, 2f, -Level.HalfD), 0.15f));
        Assert.True(level.SphereBlocked(new Vector3(0f, 2f, Level.HalfD + Level.CourtD), 0.15f));
        // At height 0.05 a sphere of radius 0.15 reaches below the floor.
        Assert.True(level.SphereBlocked(new Vector3(0f, 0.05f, 0f), 0.15f));
        // Only the hall has a ceiling; the courtyard is open to the sky.
        Assert.True(level.SphereBlocked(new Vector3(0f, Level.WallH - 0.05f, 0f), 0.15f));
        Assert.False(level.SphereBlocked(new Vector3(0f, Level.WallH - 0.05f, Level.HalfD + 6f), 0.15f));
        // This point lies 0.65 m past the face at z 3.85 that the pillar walk above stops against.
        Assert.True(level.SphereBlocked(new Vector3(6.5f, 2f, 4.5f), 0.15f));
    }
}
