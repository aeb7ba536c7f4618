/*
 * Builds a static level: an indoor hall whose back wall has a door onto a hedged courtyard, all
 * enclosed by a sky box and a distant tree-line. The constructor makes procedural textures and
 * fills one MeshBuilder per material through BuildHall, BuildCourtyard and BuildBackdrop. It then
 * bakes each non-empty builder into a mesh paired with its texture and emissive strength. While
 * building, the hall and courtyard also record axis-aligned collider boxes and light-shaft quads.
 * Draw and DrawLightShafts hand these to the renderers, and MoveWithCollision and SphereBlocked
 * test positions against the colliders. Dispose frees the baked meshes and their textures.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpellCaster.Rendering;

namespace SpellCaster.World;

/// <summary>
/// Geometry is authored directly in world coordinates, so nothing here keeps a per-object
/// transform.
/// </summary>
public class Level : IDisposable
{
    /// <summary>
    /// The hall spans x from -13 to 13; the courtyard reuses the same width.
    /// </summary>
    public const float HalfW = 13f;
    /// <summary>
    /// The hall spans z from -9 to 9, so its back wall sits at z = 9.
    /// </summary>
    public const float HalfD = 9f;
    /// <summary>
    /// Interior wall and ceiling height; SphereBlocked applies this ceiling only inside the hall.
    /// </summary>
    public const float WallH = 5.5f;
    /// <summary>
    /// The courtyard runs from z = 9 to z = 29 (HalfD + CourtD).
    /// </summary>
    public const float CourtD = 20f;
    /// <summary>
    /// The door gap spans x from -1.5 to 1.5 in the back wall.
    /// </summary>
    const float DoorHalf = 1.5f;
    /// <summary>
    /// The lintel starts at this height; a mover's box must stay below 3.4 to fit through the door.
    /// </summary>
    const float DoorH = 3.4f;

    /// <summary>
    /// One entry per non-empty material builder; emissive is passed unchanged to
    /// WorldRenderer.DrawMesh.
    /// </summary>
    readonly List<(Mesh mesh, Texture2D tex, float emissive)> _staticMeshes = new();
    /// <summary>
    /// World-space boxes from the hall and courtyard, shared by MoveWithCollision and
    /// SphereBlocked; order does not matter.
    /// </summary>
    readonly List<BoundingBox> _colliders = new();
    /// <summary>
    /// Each shaft is a quad centre, two half-axis vectors and a colour, in the form
    /// BillboardRenderer.AddQuadAxes takes.
    /// </summary>
    readonly List<(Vector3 center, Vector3 a, Vector3 b, Color c)> _shafts = new();

    public IReadOnlyList<BoundingBox> Colliders => _colliders;
    /// <summary>
    /// Spawns in the courtyard at z = 14, five units outside the door and facing the hall.
    /// </summary>
    public Vector3 PlayerSpawn => new(0f, 0f, HalfD + 5f);
    /// <summary>
    /// The first five points lie inside the hall (|z| &lt; 9); the last two are in the courtyard at
    /// z = 16.
    /// </summary>
    public IReadOnlyList<Vector3> EnemySpawns { get; } = new[]
    {
        new Vector3(-9f, 0f, -5f),
        new Vector3(9f, 0f, -5f),
        new Vector3(-9f, 0f, 3f),
        new Vector3(9f, 0f, 3f),
        new Vector3(0f, 0f, -6.5f),
        new Vector3(-8f, 0f, 16f),
        new Vector3(8f, 0f, 16f),
    };

    /// <summary>
    /// The hall and courtyard share the stone, marble, leaves and dark-wood builders, so each
    /// material becomes a single mesh covering both areas.
    /// </summary>
    public Level(GraphicsDevice gd)
    {
        var stoneTex = ProceduralTextures.StoneWall(gd, 64);
        var woodTex = ProceduralTextures.WoodFloor(gd, 64);
        var marbleTex = ProceduralTextures.Marble(gd, 32);
        var leafTex = ProceduralTextures.Leaves(gd, 32);
        var plantTex = ProceduralTextures.Planter(gd, 32);
        var darkTex = ProceduralTextures.DarkWood(gd, 32);
        var glowTex = ProceduralTextures.WindowGlow(gd, 32);
        var grassTex = ProceduralTextures.Grass(gd, 64);
        var waterTex = ProceduralTextures.Water(gd, 32);
        var skyTex = ProceduralTextures.Sky(gd, 128);
        var treeTex = ProceduralTextures.ForestBackdrop(gd, 64);
        var flowerTex = ProceduralTextures.FlowerBush(gd, 32);

        var stoneB = new MeshBuilder();
        var woodB = new MeshBuilder();
        var marbleB = new MeshBuilder();
        var leavesB = new MeshBuilder();
        var planterB = new MeshBuilder();
        var darkWoodB = new MeshBuilder();
        var windowB = new MeshBuilder();

        var grassB = new MeshBuilder();
        var waterB = new MeshBuilder();
        var skyB = new MeshBuilder();
        var forestB = new MeshBuilder();
        var flowersB = new MeshBuilder();

        // All geometry must be added before baking, because Bake turns a builder into a mesh once
        // and never revisits it.
        BuildHall(stoneB, woodB, marbleB, leavesB, planterB, darkWoodB, windowB);
        BuildCourtyard(grassB, waterB, marbleB, leavesB, darkWoodB, flowersB, stoneB);
        BuildBackdrop(skyB, forestB);

        // Emissive strengths: window glass and sky are fully lit (1), water 0.55, the forest
        // backdrop 0.35, and everything else 0.
        Bake(gd, stoneB, stoneTex, 0f);
        Bake(gd, woodB, woodTex, 0f);
        Bake(gd, marbleB, marbleTex, 0f);
        Bake(gd, planterB, plantTex, 0f);
        Bake(gd, leavesB, leafTex, 0f);
        Bake(gd, darkWoodB, darkTex, 0f);
        Bake(gd, windowB, glowTex, 1f);
        Bake(gd, grassB, grassTex, 0f);
        Bake(gd, waterB, waterTex, 0.55f);
        Bake(gd, skyB, skyTex, 1f);
        Bake(gd, forestB, treeTex, 0.35f);
        Bake(gd, flowersB, flowerTex, 0f);
    }

    /// <summary>
    /// Adds the hall's surfaces, trim, windows, pillars, planters, beams and dais, plus its
    /// colliders and light shafts.
    /// </summary>
    void BuildHall(MeshBuilder stoneB, MeshBuilder woodB, MeshBuilder marbleB, MeshBuilder leavesB,
                   MeshBuilder planterB, MeshBuilder darkWoodB, MeshBuilder windowB)
    {
        float x0 = -HalfW, x1 = HalfW, z0 = -HalfD, z1 = HalfD;

        // floor
        woodB.AddQuad(new Vector3(x0, 0f, z0), new Vector3(x1, 0f, z0), new Vector3(x1, 0f, z1), new Vector3(x0, 0f, z1), 0.5f);
        // ceiling
        stoneB.AddQuad(new Vector3(x0, WallH, z1), new Vector3(x1, WallH, z1), new Vector3(x1, WallH, z0), new Vector3(x0, WallH, z0), 0.5f);

        // end wall (far from player) and side walls
        stoneB.AddQuad(new Vector3(x0, WallH, z0), new Vector3(x1, WallH, z0), new Vector3(x1, 0f, z0), new Vector3(x0, 0f, z0), 0.5f);
        // Left wall at x = -13, spanning the full hall depth.
        stoneB.AddQuad(new Vector3(x0, WallH, z1), new Vector3(x0, WallH, z0), new Vector3(x0, 0f, z0), new Vector3(x0, 0f, z1), 0.5f);
        // Right wall at x = 13, which holds the three grand windows below.
        stoneB.AddQuad(new Vector3(x1, WallH, z0), new Vector3(x1, WallH, z1), new Vector3(x1, 0f, z1), new Vector3(x1, 0f, z0), 0.5f);

        // back wall (z = +HalfD) with a door gap in the middle
        stoneB.AddQuad(new Vector3(-DoorHalf, WallH, z1), new Vector3(x0, WallH, z1), new Vector3(x0, 0f, z1), new Vector3(-DoorHalf, 0f, z1), 0.5f);
        stoneB.AddQuad(new Vector3(x1, WallH, z1), new Vector3(DoorHalf, WallH, z1), new Vector3(DoorHalf, 0f, z1), new Vector3(x1, 0f, z1), 0.5f);
        stoneB.AddQuad(new Vector3(DoorHalf, WallH, z1), new Vector3(-DoorHalf, WallH, z1), new Vector3(-DoorHalf, DoorH, z1), new Vector3(DoorHalf, DoorH, z1), 0.5f);

        // outer face of the back wall, seen from the courtyard
        stoneB.AddQuad(new Vector3(x0, 6.3f, z1), new Vector3(-DoorHalf, 6.3f, z1), new Vector3(-DoorHalf, 0f, z1), new Vector3(x0, 0f, z1), 0.5f);
        stoneB.AddQuad(new Vector3(DoorHalf, 6.3f, z1), new Vector3(x1, 6.3f, z1), new Vector3(x1, 0f, z1), new Vector3(DoorHalf, 0f, z1), 0.5f);
        stoneB.AddQuad(new Vector3(-DoorHalf, 6.3f, z1), new Vector3(DoorHalf, 6.3f, z1), new Vector3(DoorHalf, DoorH, z1), new Vector3(-DoorHalf, DoorH, z1), 0.5f);

        // dark wood trim along the top of the back wall
        darkWoodB.AddBox(new Vector3(x0, 6.3f, z1 - 0.3f), new Vector3(x1, 6.65f, z1 + 0.3f), 1f);
        // marble door frame
        marbleB.AddBox(new Vector3(-DoorHalf - 0.25f, 0f, z1 - 0.15f), new Vector3(-DoorHalf, DoorH + 0.25f, z1 + 0.15f), 1f);
        marbleB.AddBox(new Vector3(DoorHalf, 0f, z1 - 0.15f), new Vector3(DoorHalf + 0.25f, DoorH + 0.25f, z1 + 0.15f), 1f);
        marbleB.AddBox(new Vector3(-DoorHalf - 0.25f, DoorH, z1 - 0.15f), new Vector3(DoorHalf + 0.25f, DoorH + 0.25f, z1 + 0.15f), 1f);

        // colliders for walls
        _colliders.Add(new BoundingBox(new Vector3(x0 - 1, 0, z0 - 1), new Vector3(x1 + 1, WallH, z0)));
        // Both side-wall colliders run the whole level length, to z = 30 (HalfD + CourtD + 1), so
        // they also bound the courtyard.
        _colliders.Add(new BoundingBox(new Vector3(x0 - 1, 0, z0 - 1), new Vector3(x0, WallH, z1 + CourtD + 1)));
        _colliders.Add(new BoundingBox(new Vector3(x1, 0, z0 - 1), new Vector3(x1 + 1, WallH, z1 + CourtD + 1)));
        // The three back-wall colliders mirror the visible panels: two beside the gap and one
        // above DoorH. A box lower than 3.4 can therefore pass through the door.
        _colliders.Add(new BoundingBox(new Vector3(x0 - 1, 0, z1 - 0.1f), new Vector3(-DoorHalf, WallH, z1 + 0.2f)));
        _colliders.Add(new BoundingBox(new Vector3(DoorHalf, 0, z1 - 0.1f), new Vector3(x1 + 1, WallH, z1 + 0.2f)));
        _colliders.Add(new BoundingBox(new Vector3(-DoorHalf, DoorH, z1 - 0.1f), new Vector3(DoorHalf, WallH, z1 + 0.2f)));

        // grand windows on right wall with light shafts
        for (int k = -1; k <= 1; k++)
        {
            // k = -1, 0, 1 puts windows at z = -5.5, 0 and 5.5.
            float wz = k * 5.5f;
            // The glass is inset 0.02 from the wall plane so it does not share depth with the wall
            // quad.
            float wx = x1 - 0.02f;
            windowB.AddQuad(new Vector3(wx, 4.6f, wz - 0.9f), new Vector3(wx, 4.6f, wz + 0.9f),
                            new Vector3(wx, 1.3f, wz + 0.9f), new Vector3(wx, 1.3f, wz - 0.9f), 0.4f);
            // window frame
            marbleB.AddBox(new Vector3(x1 - 0.12f, 1.1f, wz - 1.15f), new Vector3(x1 - 0.01f, 1.3f, wz + 1.15f), 1f);
            marbleB.AddBox(new Vector3(x1 - 0.12f, 4.6f, wz - 1.15f), new Vector3(x1 - 0.01f, 4.8f, wz + 1.15f), 1f);
            marbleB.AddBox(new Vector3(x1 - 0.12f, 1.1f, wz - 1.15f), new Vector3(x1 - 0.01f, 4.8f, wz - 0.95f), 1f);
            marbleB.AddBox(new Vector3(x1 - 0.12f, 1.1f, wz + 0.95f), new Vector3(x1 - 0.01f, 4.8f, wz + 1.15f), 1f);

            // For k = 0 the shaft runs from (12.9, 4.4, 0) to (6.5, 0.05, 0.8). That gives centre
            // (9.7, 2.225, 0.4) and long half-axis (-3.2, -2.175, 0.4).
            var src = new Vector3(x1 - 0.1f, 4.4f, wz);
            var end = new Vector3(x1 * 0.5f, 0.05f, wz + 0.8f); // slanted toward center
            var mid = (src + end) * 0.5f;
            // Two overlapping quads share the same long axis: a wider, brighter one (half-width 1)
            // and a narrower, dimmer one (0.55).
            _shafts.Add((mid, (end - src) * 0.5f, new Vector3(0, 0, 1), new Color(90, 74, 38)));
            _shafts.Add((mid, (end - src) * 0.5f, new Vector3(0, 0, 0.55f), new Color(70, 60, 28)));
        }

        // window high on the end wall
        windowB.AddQuad(new Vector3(-1.2f, 4.8f, z0 + 0.02f), new Vector3(1.2f, 4.8f, z0 + 0.02f),
                        new Vector3(1.2f, 3.6f, z0 + 0.02f), new Vector3(-1.2f, 3.6f, z0 + 0.02f), 0.4f);

        // marble pillars with base and capital
        foreach (var px in new[] { -6.5f, 6.5f })
        {
            // Pillars stand at the four combinations of x = ±6.5 and z = ±4.5.
            foreach (var pz in new[] { -4.5f, 4.5f })
            {
                // The shaft is 0.9 wide; the base (0 to 0.5) and capital (5.0 to 5.5) flare to
                // 1.3.
                marbleB.AddBox(new Vector3(px - 0.45f, 0f, pz - 0.45f), new Vector3(px + 0.45f, WallH, pz + 0.45f), 0.8f);
                marbleB.AddBox(new Vector3(px - 0.65f, 0f, pz - 0.65f), new Vector3(px + 0.65f, 0.5f, pz + 0.65f), 0.8f);
                marbleB.AddBox(new Vector3(px - 0.65f, 5.0f, pz - 0.65f), new Vector3(px + 0.65f, WallH, pz + 0.65f), 0.8f);
                // The collider uses the wider 1.3 footprint over the full height, so movers stop
                // at the base's edge.
                _colliders.Add(new BoundingBox(new Vector3(px - 0.65f, 0f, pz - 0.65f), new Vector3(px + 0.65f, WallH, pz + 0.65f)));
                // leaf garland wrapped around the pillar
                leavesB.AddBox(new Vector3(px - 0.5f, 1.2f, pz - 0.5f), new Vector3(px + 0.5f, 2.2f, pz + 0.5f), 1.2f);
            }
        }

        // planters with shrubs
        foreach (var (px, pz, pw, pd) in new[] { (-10.5f, 0f, 1.2f, 3.5f), (10.5f, -7f, 1.2f, 1.2f), (0f, -8f, 4f, 0.9f),
                                                 (-5.5f, 7.5f, 2.2f, 0.9f), (5.5f, 7.5f, 2.2f, 0.9f) })
        {
            // Each tuple is (centre x, centre z, width, depth); the planter box is 0.65 tall.
            planterB.AddBox(new Vector3(px - pw / 2f, 0f, pz - pd / 2f), new Vector3(px + pw / 2f, 0.65f, pz + pd / 2f), 1.5f);
            // The shrub is inset 0.1 on each side and starts at 0.5, so it pokes out of the
            // planter up to 1.5.
            leavesB.AddBox(new Vector3(px - pw / 2f + 0.1f, 0.5f, pz - pd / 2f + 0.1f), new Vector3(px + pw / 2f - 0.1f, 1.5f, pz + pd / 2f - 0.1f), 1.4f);
            // The collider stops at 1.2, below the shrub top.
            _colliders.Add(new BoundingBox(new Vector3(px - pw / 2f, 0f, pz - pd / 2f), new Vector3(px + pw / 2f, 1.2f, pz + pd / 2f)));
        }

        // ceiling beams (dark wood) with hanging vines
        var rng = new Random(1234);
        // The fixed seed makes the vine positions and lengths the same every run.
        for (int i = 0; i < 5; i++)
        {
            // Five beams sit at z = -7, -3.5, 0, 3.5 and 7, each 0.44 deep, just under the
            // ceiling.
            float bz = -7f + i * 3.5f;
            darkWoodB.AddBox(new Vector3(x0, 5.05f, bz - 0.22f), new Vector3(x1, WallH, bz + 0.22f), 1.2f);
            for (int j = 0; j < 4; j++)
            {
                // Vine x falls in [-11, 11) and length in [0.8, 2.4); each vine hangs from 5.1
                // down to 5.05 - len.
                float vx = -11f + (float)rng.NextDouble() * 22f;
                float len = 0.8f + (float)rng.NextDouble() * 1.6f;
                leavesB.AddBox(new Vector3(vx - 0.12f, 5.05f - len, bz - 0.12f), new Vector3(vx + 0.12f, 5.1f, bz + 0.12f), 2f);
            }
        }

        // marble dais in the center with leaf trim
        marbleB.AddBox(new Vector3(-2.2f, 0f, -2.2f), new Vector3(2.2f, 0.25f, 2.2f), 0.8f);
        // Leaf strips line only the front and back edges of the dais.
        leavesB.AddBox(new Vector3(-2.3f, 0.2f, -2.3f), new Vector3(2.3f, 0.3f, -2.1f), 2f);
        leavesB.AddBox(new Vector3(-2.3f, 0.2f, 2.1f), new Vector3(2.3f, 0.3f, 2.3f), 2f);
    }

    /// <summary>
    /// Lays out the courtyard between z = 9 and z = 29, adding geometry to builders partly shared
    /// with the hall.
    /// </summary>
    void BuildCourtyard(MeshBuilder grassB, MeshBuilder waterB, MeshBuilder marbleB, MeshBuilder leavesB,
                        MeshBuilder darkWoodB, MeshBuilder flowersB, MeshBuilder stoneB)
    {
        float z0 = HalfD;            // where the hall's back wall is
        float z1 = HalfD + CourtD;   // far end (sky visible beyond)
        float x0 = -HalfW, x1 = HalfW;

        // grass floor
        grassB.AddQuad(new Vector3(x0, 0f, z0), new Vector3(x1, 0f, z0), new Vector3(x1, 0f, z1), new Vector3(x0, 0f, z1), 0.4f);

        // marble path from the door
        marbleB.AddBox(new Vector3(-1.1f, 0f, z0), new Vector3(1.1f, 0.06f, z0 + 9f), 0.8f);

        // hedges along the sides and the far end
        leavesB.AddBox(new Vector3(-HalfW, 0f, z0), new Vector3(-HalfW + 0.9f, 3.0f, z1), 1.2f);
        // The side hedges are 0.9 thick and 3 tall and run the full courtyard depth; the end hedge
        // closes z = 28.1 to 29.
        leavesB.AddBox(new Vector3(x1 - 0.9f, 0f, z0), new Vector3(x1, 3.0f, z1), 1.2f);
        leavesB.AddBox(new Vector3(x0, 0f, z1 - 0.9f), new Vector3(x1, 3.0f, z1), 1.2f); // end hedge
        // The hedge colliders match the hedge boxes exactly.
        _colliders.Add(new BoundingBox(new Vector3(x0, 0f, z0), new Vector3(-HalfW + 0.9f, 3.0f, z1)));
        _colliders.Add(new BoundingBox(new Vector3(x1 - 0.9f, 0f, z0), new Vector3(x1, 3.0f, z1)));
        _colliders.Add(new BoundingBox(new Vector3(x0, 0f, z1 - 0.9f), new Vector3(x1, 3.0f, z1)));

        // fountain pond
        float fx = 6f, fz = z0 + 12f, R = 3.2f;
        // The pond centre is (6, 21). With R = 3.2 the water covers x 2.8 to 9.2 and z 17.8 to
        // 24.2, raised 0.12 above the grass.
        waterB.AddQuad(new Vector3(fx - R, 0.12f, fz - R), new Vector3(fx + R, 0.12f, fz - R), new Vector3(fx + R, 0.12f, fz + R), new Vector3(fx - R, 0.12f, fz + R), 0.6f);
        // stone rim
        marbleB.AddBox(new Vector3(fx - R - 0.4f, 0f, fz - R - 0.4f), new Vector3(fx + R + 0.4f, 0.35f, fz - R), 1f);
        // The rim's four 0.4-wide pieces surround the water, and the two z-side pieces also cover
        // the corners.
        marbleB.AddBox(new Vector3(fx - R - 0.4f, 0f, fz + R), new Vector3(fx + R + 0.4f, 0.35f, fz + R + 0.4f), 1f);
        marbleB.AddBox(new Vector3(fx - R - 0.4f, 0f, fz - R), new Vector3(fx - R, 0.35f, fz + R), 1f);
        marbleB.AddBox(new Vector3(fx + R, 0f, fz - R), new Vector3(fx + R + 0.4f, 0.35f, fz + R), 1f);
        // One 0.5-high box covers the whole pond and rim, so movers cannot walk onto the water.
        _colliders.Add(new BoundingBox(new Vector3(fx - R - 0.4f, 0f, fz - R - 0.4f), new Vector3(fx + R + 0.4f, 0.5f, fz + R + 0.4f)));

        // trees: dark wood trunk + tiered leaf crowns
        foreach (var (sx, sz) in new[] { (-8f, z0 + 5f), (-7.5f, z0 + 15f), (9f, z0 + 5.5f), (3f, z0 + 17f) })
        {
            // Each trunk is 0.6 wide and 3.2 tall; the three crown tiers narrow from 3.8 to 2.6 to
            // 1.4 wide.
            darkWoodB.AddBox(new Vector3(sx - 0.3f, 0f, sz - 0.3f), new Vector3(sx + 0.3f, 3.2f, sz + 0.3f), 1.5f);
            leavesB.AddBox(new Vector3(sx - 1.9f, 2.6f, sz - 1.9f), new Vector3(sx + 1.9f, 4.0f, sz + 1.9f), 0.9f);
            leavesB.AddBox(new Vector3(sx - 1.3f, 4.0f, sz - 1.3f), new Vector3(sx + 1.3f, 5.1f, sz + 1.3f), 0.9f);
            leavesB.AddBox(new Vector3(sx - 0.7f, 5.1f, sz - 0.7f), new Vector3(sx + 0.7f, 5.8f, sz + 0.7f), 0.9f);
            // Only the trunk gets a collider, 0.7 wide; the crowns above 2.6 do not block.
            _colliders.Add(new BoundingBox(new Vector3(sx - 0.35f, 0f, sz - 0.35f), new Vector3(sx + 0.35f, 3.2f, sz + 0.35f)));
        }

        // flower beds (whole-box flower texture for a smooth painterly look)
        foreach (var (bx, bz, r) in new[] { (-4f, z0 + 3f, 0.7f), (2f, z0 + 6f, 0.5f), (-9.5f, z0 + 10f, 0.8f),
                                            (10f, z0 + 14f, 0.6f), (0f, z0 + 13f, 0.55f), (7f, z0 + 3.5f, 0.5f) })
        {
            // A bed is 2r square and 1.3r tall; for example r = 0.7 gives a 1.4-wide, 0.91-tall
            // box. The beds add no colliders.
            flowersB.AddBox(new Vector3(bx - r, 0f, bz - r), new Vector3(bx + r, r * 1.3f, bz + r), 1.6f);
        }

        // little stone bench by the pond
        stoneB.AddBox(new Vector3(1f, 0f, fz - 0.4f), new Vector3(3.2f, 0.45f, fz + 0.4f), 1.2f);
        // The bench collider is identical to its 0.45-high box.
        _colliders.Add(new BoundingBox(new Vector3(1f, 0f, fz - 0.4f), new Vector3(3.2f, 0.45f, fz + 0.4f)));
    }

    /// <summary>
    /// Adds visual-only surroundings with no colliders: a large sky box and three tree-line planes.
    /// </summary>
    void BuildBackdrop(MeshBuilder skyB, MeshBuilder forestB)
    {
        // sky box around the whole level, seen from inside
        const float r = 90f, top = 22f, bottom = -2f;
        // The sky box is centred at z = 20, between the hall's far wall (-9) and the courtyard end
        // (29).
        const float cz = 20f;
        // The sky box spans z from -70 to 110, x ±90 and y from -2 to 22.
        const float zn = cz - r, zf = cz + r;
        float zEnd = HalfD + CourtD;

        // The top quad is followed by the left, right, far and near walls, ordered so they are
        // seen from inside.
        skyB.AddQuad(new Vector3(-r, top, zf), new Vector3(r, top, zf), new Vector3(r, top, zn), new Vector3(-r, top, zn), 0.04f);
        skyB.AddQuad(new Vector3(-r, top, zf), new Vector3(-r, top, zn), new Vector3(-r, bottom, zn), new Vector3(-r, bottom, zf), 0.05f);
        skyB.AddQuad(new Vector3(r, top, zn), new Vector3(r, top, zf), new Vector3(r, bottom, zf), new Vector3(r, bottom, zn), 0.05f);
        skyB.AddQuad(new Vector3(r, top, zf), new Vector3(-r, top, zf), new Vector3(-r, bottom, zf), new Vector3(r, bottom, zf), 0.05f);
        skyB.AddQuad(new Vector3(-r, top, zn), new Vector3(r, top, zn), new Vector3(r, bottom, zn), new Vector3(-r, bottom, zn), 0.05f);

        // distant tree-line: far plane behind the courtyard plus both sides
        forestB.AddQuad(new Vector3(18f, 13f, zEnd + 6f), new Vector3(-18f, 13f, zEnd + 6f),
                        new Vector3(-18f, 0f, zEnd + 6f), new Vector3(18f, 0f, zEnd + 6f), 0.25f);
        // The side planes stand at x = ±18, five units outside the walls, and span z 5 to 35,
        // matching the far plane at z = 35.
        forestB.AddQuad(new Vector3(-18f, 13f, zEnd + 6f), new Vector3(-18f, 13f, HalfD - 4f),
                        new Vector3(-18f, 0f, HalfD - 4f), new Vector3(-18f, 0f, zEnd + 6f), 0.25f);
        forestB.AddQuad(new Vector3(18f, 13f, HalfD - 4f), new Vector3(18f, 13f, zEnd + 6f),
                        new Vector3(18f, 0f, zEnd + 6f), new Vector3(18f, 0f, HalfD - 4f), 0.25f);
    }

    /// <summary>
    /// An empty builder adds no mesh entry.
    /// </summary>
    void Bake(GraphicsDevice gd, MeshBuilder b, Texture2D tex, float emissive)
    {
        if (b.VertexCount == 0) return;
        _staticMeshes.Add((b.Build(gd), tex, emissive));
    }

    /// <summary>
    /// Identity world matrix, since all level geometry is already in world coordinates.
    /// </summary>
    public void Draw(WorldRenderer renderer)
    {
        foreach (var (mesh, tex, emissive) in _staticMeshes)
            renderer.DrawMesh(mesh, Matrix.Identity, tex, emissive);
    }

    /// <summary>
    /// Queues every recorded shaft quad onto the billboard batch.
    /// </summary>
    public void DrawLightShafts(BillboardRenderer billboards)
    {
        foreach (var (center, a, b, col) in _shafts)
            billboards.AddQuadAxes(center, a, b, col);
    }

    // axis-separable collision (grid occ would be overkill — a few boxes)
    public Vector3 MoveWithCollision(Vector3 pos, Vector3 delta, Vector3 halfExtents)
    {
        // Each axis is tried on its own, X then Z then Y, and a blocked axis is simply dropped.
        // Pushing diagonally into the right wall therefore rejects the X step but keeps the Z
        // step, sliding along the wall.
        pos = TryAxis(pos, new Vector3(delta.X, 0, 0), halfExtents);
        pos = TryAxis(pos, new Vector3(0, 0, delta.Z), halfExtents);
        pos = TryAxis(pos, new Vector3(0, delta.Y, 0), halfExtents);
        return pos;
    }

    /// <summary>
    /// Accepts the full step or none of it; there is no partial move up to the contact point. A
    /// position already overlapping a collider can move only to a spot that overlaps none.
    /// </summary>
    Vector3 TryAxis(Vector3 pos, Vector3 delta, Vector3 half)
    {
        var p = pos + delta;
        // pos is treated as the feet: the box is raised by half.Y, so it spans pos.Y to pos.Y +
        // 2·half.Y. For example, half (0.3, 0.9, 0.3) at y = 0 spans 0 to 1.8, which clears the
        // 3.4 lintel.
        var box = new BoundingBox(p - half + new Vector3(0, half.Y, 0), p + half + new Vector3(0, half.Y, 0));
        foreach (var c in _colliders)
        {
            if (box.Intersects(c)) return pos;
        }
        return p;
    }

    /// <summary>
    /// Unlike TryAxis, center is the sphere's true centre. Cheap bounds checks run before the
    /// collider scan.
    /// </summary>
    public bool SphereBlocked(Vector3 center, float radius)
    {
        // Blocks past the side walls: for radius 0.4, |x| above 12.6.
        if (MathF.Abs(center.X) > HalfW - radius) return true;
        // Blocks before the hall's far wall or past the courtyard end, each shrunk by the radius.
        if (center.Z < -HalfD + radius || center.Z > HalfD + CourtD - radius) return true;
        // The floor test uses only half the radius, so spheres may dip slightly into the floor.
        if (center.Y < radius * 0.5f) return true;
        // The ceiling applies only inside the hall (z < 9), leaving the courtyard open to the sky.
        // For r = 0.4 a sphere blocks above y = 5.3.
        if (center.Z < HalfD && center.Y > WallH - radius * 0.5f) return true;
        var sphere = new BoundingSphere(center, radius);
        foreach (var c in _colliders)
        {
            if (sphere.Intersects(c)) return true;
        }
        return false;
    }

    /// <summary>
    /// Disposes each baked mesh and the texture stored with it.
    /// </summary>
    public void Dispose()
    {
        foreach (var (mesh, tex, _) in _staticMeshes) { mesh.Dispose(); tex.Dispose(); }
    }
}
