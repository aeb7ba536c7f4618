/*
 * Runs the stone-golem enemies. Enemy holds one golem's mutable state, and EnemySystem owns the
 * list of golems. It spawns waves at the level's spawn points, steers chasing golems toward the
 * player, applies their melee hits and removes dying golems after a short sink animation. Raycast
 * finds a target and Damage hurts it, starting knockback and death effects. Draw and DrawGlows
 * show whatever state the last Update left. Waves spawn only when not peaceful, and clearing one
 * raises OnWaveCleared before the next wave arrives three seconds later.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpellCaster.Core;
using SpellCaster.Rendering;
using SpellCaster.World;

namespace SpellCaster.Combat;

/// <summary>Mossy stone golem — grows from ruin floor earth. Spawn, chase, melee the player.</summary>
public class Enemy
{
    /// <summary>
    /// Feet position on the ground plane; Update pins Y to 0 after each collision move.
    /// </summary>
    public Vector3 Position;
    public Vector3 Velocity;
    /// <summary>
    /// Extra velocity from hits, added on top of steering and decayed by Update to 2% per second.
    /// </summary>
    public Vector3 Knockback;
    /// <summary>
    /// Yaw in radians; rotating the model's -Z front by it gives the direction the golem looks,
    /// used by both Draw and DrawGlows.
    /// </summary>
    public float Facing;
    public int Health = 5;
    public EnemyState State;
    public float HurtFlash;
    /// <summary>
    /// Seconds since entering Dying; at 0.7 Update removes the golem, which is also where Draw's
    /// sink ends.
    /// </summary>
    public float DeathTimer;
    /// <summary>
    /// Starts at 0, so a golem can strike on the first frame it is in range.
    /// </summary>
    public float AttackCooldown;
    public float AnimPhase;
    public const float Radius = 0.55f;
    public const float Height = 1.9f;

    /// <summary>
    /// 1.045 is 0.55 of Height; this point anchors the hit sphere and the death effects.
    /// </summary>
    public Vector3 Center => Position + new Vector3(0, 1.045f, 0);

    /// <summary>
    /// Idle and Chase both count as alive; a dying golem stays in the list until its timer runs out
    /// but is skipped for hits, separation and attacks.
    /// </summary>
    public bool Alive => State != EnemyState.Dying;
}

public class EnemySystem
{
    public readonly List<Enemy> Enemies = new();
    private readonly Level _level;
    private readonly ParticleSystem _particles;
    private readonly LightManager _lights;
    private readonly AudioSystem _audio;
    private readonly Random _rng = new();

    private Mesh _body;
    private Texture2D _bodyTex, _mossTex;

    private float _respawnTimer;
    /// <summary>
    /// Starts true, so no golems spawn until Peaceful is set false.
    /// </summary>
    private bool _peaceful = true;
    public int StartWave = 1;
    /// <summary>
    /// Makes OnWaveCleared fire once per wave; SpawnWave clears it.
    /// </summary>
    private bool _waveClearedFired;
    public event Action<int> OnWaveCleared; // passes the NEXT wave number

    public int WaveNumber { get; private set; }
    public int AliveCount { get; private set; }

    private const float SightRange = 12f;
    private const float MoveSpeed = 2.3f;
    private const float AttackRange = 1.7f;
    private const int AttackDamage = 14;

    public EnemySystem(GraphicsDevice gd, Level level, ParticleSystem particles, LightManager lights, AudioSystem audio)
    {
        _level = level;
        _particles = particles;
        _lights = lights;
        _audio = audio;

        // Every body part is this one unit cube centred on the origin, scaled and placed per part
        // in Draw.
        var mb = new MeshBuilder();
        mb.AddBox(new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(0.5f, 0.5f, 0.5f), 1.5f);
        _body = mb.Build(gd);

        _bodyTex = ProceduralTextures.StoneWall(gd, 32);
        _mossTex = ProceduralTextures.Leaves(gd, 32);
    }

    public void Reset()
    {
        Enemies.Clear();
        if (!_peaceful) SpawnWave(StartWave);
    }

    public void Update(float dt, Player player)
    {
        AliveCount = 0;
        // Walks backwards so RemoveAt on a finished golem does not skip the next entry.
        for (int i = Enemies.Count - 1; i >= 0; i--)
        {
            var e = Enemies[i];
            e.AnimPhase += dt;
            if (e.HurtFlash > 0) e.HurtFlash -= dt;

            if (e.State == EnemyState.Dying)
            {
                e.DeathTimer += dt;
                if (e.DeathTimer > 0.7f) Enemies.RemoveAt(i);
                continue;
            }

            AliveCount++;
            var toPlayer = player.Position - e.Position;
            toPlayer.Y = 0;
            float dist = toPlayer.Length();

            // Nothing here returns a golem to Idle, so once the player comes within 12 units on
            // the ground plane it chases for the rest of its life.
            if (e.State == EnemyState.Idle && dist < SightRange)
                e.State = EnemyState.Chase;

            Vector3 desired = Vector3.Zero;
            if (e.State == EnemyState.Chase && dist > 0.01f)
            {
                var dir = toPlayer / dist;
                // Atan2(-x, -z) is the yaw that turns -Z onto dir; for a player due east, dir
                // (1,0,0), it gives -π/2.
                e.Facing = MathF.Atan2(-dir.X, -dir.Z);
                // The 1.36 stop distance lies inside AttackRange 1.7, so a golem halts where it
                // can still strike.
                if (dist > 1.36f) desired = dir * MoveSpeed; // stop just short of touching
                // separation steering from nearby enemies
                foreach (var o in Enemies)
                {
                    if (o == e || !o.Alive) continue;
                    var diff = e.Position - o.Position; diff.Y = 0;
                    float d2 = diff.LengthSquared();
                    // Neighbours closer than about 1.1 units (squared 1.2) each add a 1.5 units/s
                    // push away; the 0.001 floor avoids dividing by a near-zero distance.
                    if (d2 < 1.2f && d2 > 0.001f) desired += diff / MathF.Sqrt(d2) * 1.5f;
                }

                // The cooldown only runs while chasing; at 1.25 s per strike a golem deals at most
                // 14 damage per 1.25 s.
                e.AttackCooldown -= dt;
                if (dist < AttackRange && e.AttackCooldown <= 0 && player.Alive)
                {
                    e.AttackCooldown = 1.25f;
                    // The direction points from golem to player, so the player is knocked away.
                    player.TakeDamage(AttackDamage, Vector3.Normalize(toPlayer));
                    _particles.Burst(player.Position + new Vector3(0, 1.3f, 0), 10, 2.5f, new Color(180, 255, 120), new Color(60, 100, 30), 0.12f, 0.4f, 0f);
                }
            }

            // knockback decays
            e.Knockback *= MathF.Pow(0.02f, dt);
            var vel = desired + e.Knockback;
            e.Position = _level.MoveWithCollision(e.Position, vel * dt, new Vector3(Enemy.Radius, Enemy.Height * 0.5f, Enemy.Radius));
            e.Position.Y = 0;
        }

        // Dying golems are not counted, so the wait can start while the last one is still sinking.
        if (AliveCount == 0 && !_peaceful)
        {
            if (!_waveClearedFired && WaveNumber > 0)
            {
                _waveClearedFired = true;
                // Passes WaveNumber + 1; requiring WaveNumber > 0 stops this firing before any
                // wave exists.
                OnWaveCleared?.Invoke(WaveNumber + 1);
            }

            _respawnTimer += dt;
            if (_respawnTimer > 3f)
            {
                _respawnTimer = 0;
                // Needs three continuous seconds with no living golem; any living golem resets the
                // wait.
                SpawnWave(WaveNumber + 1);
            }
        }
        else _respawnTimer = 0;
    }

    /// <summary>Spawns the given wave; the enemy count grows with the wave number.</summary>
    private void SpawnWave(int wave)
    {
        WaveNumber = wave;
        _waveClearedFired = false;
        // Wave 1 brings 3 golems, wave 5 brings 7.
        int count = 2 + wave;
        for (int i = 0; i < count; i++)
        {
            // Spawn points are reused in turn when the wave is larger than the list; EnemySpawns
            // must not be empty, as the modulo by zero throws.
            var pos = _level.EnemySpawns[i % _level.EnemySpawns.Count];
            // Random facing and phase keep golems from bobbing in step.
            Enemies.Add(new Enemy { Position = pos, Health = 5, Facing = (float)(_rng.NextDouble() * Math.PI * 2), AnimPhase = (float)_rng.NextDouble() * 10f });
        }
    }

    /// <summary>
    /// The setter always calls Reset, so even assigning the same value clears the golems and
    /// restarts at StartWave.
    /// </summary>
    public bool Peaceful { get => _peaceful; set { _peaceful = value; Reset(); } }

    /// <summary>
    /// Returns false and changes nothing for a golem already dying; a killing hit still returns
    /// true.
    /// </summary>
    public bool Damage(Enemy e, int amount, Vector3 knockDir, float knockForce)
    {
        if (!e.Alive) return false;
        e.Health -= amount;
        e.HurtFlash = 0.18f;
        // Knockback stays horizontal, and a near-zero direction is skipped because normalising it
        // would give NaN.
        knockDir.Y = 0;
        if (knockDir.LengthSquared() > 0.001f)
            e.Knockback += Vector3.Normalize(knockDir) * knockForce;
        if (e.Health <= 0)
        {
            e.State = EnemyState.Dying;
            e.DeathTimer = 0;
            _particles.Burst(e.Center, 36, 4.5f, new Color(150, 200, 90), new Color(80, 60, 40), 0.2f, 0.9f, 4f);
            _particles.Burst(e.Center, 16, 2.2f, new Color(255, 230, 150), new Color(120, 90, 30), 0.14f, 0.6f, 0f);
            _lights.AddPulse(e.Center, new Vector3(0.6f, 0.9f, 0.4f), 5f, 0.5f);
            _audio.PlayEnemyDeath();
        }
        else _audio.PlayEnemyHit();
        return true;
    }

    /// <summary>CPU ray vs enemies. Returns the nearest enemy hit and sets hitDist.</summary>
    public Enemy Raycast(Vector3 origin, Vector3 dir, float maxDist, out float hitDist)
    {
        Enemy best = null;
        // hitDist starts at maxDist, so only nearer hits count; with no hit the method returns
        // null and leaves hitDist at maxDist.
        hitDist = maxDist;
        var ray = new Ray(origin, dir);
        foreach (var e in Enemies)
        {
            if (!e.Alive) continue;
            var sphere = new BoundingSphere(e.Center, 0.8f);
            float? d = ray.Intersects(sphere);
            if (d.HasValue && d.Value < hitDist) { hitDist = d.Value; best = e; }
        }
        return best;
    }

    // ---------- rendering ----------

    public void Draw(WorldRenderer renderer)
    {
        // Dying golems are still drawn so their sink shows until removal.
        foreach (var e in Enemies)
        {
            float bob = MathF.Sin(e.AnimPhase * 6f) * 0.06f;
            // Arms swing 0.5 rad while chasing and 0.1 otherwise; each leg swings opposite its
            // same-side arm at 0.7 of that.
            float stride = MathF.Sin(e.AnimPhase * 6f) * (e.State == EnemyState.Chase ? 0.5f : 0.1f);
            float sink = 0, dim = 1f;
            if (e.State == EnemyState.Dying)
            {
                // t runs 0 to 1 over the death; at t = 0.5 the golem has sunk 0.7 and its torso
                // width is scaled by 0.7.
                float t = e.DeathTimer / 0.7f;
                sink = t * 1.4f; dim = 1f - t * 0.6f;
            }
            var tint = Vector3.One;
            if (e.HurtFlash > 0) tint = new Vector3(2.2f, 0.9f, 0.7f);
            // Applied after the hurt tint, so it wins on a killing hit.
            if (e.State == EnemyState.Dying) tint = new Vector3(0.7f, 0.65f, 0.5f);

            // Each part is scaled, rotated and moved in local space before this root places it;
            // since the cube is unit-sized, each scale is the part's size and each translation its
            // centre height.
            var root = Matrix.CreateRotationY(e.Facing) * Matrix.CreateTranslation(e.Position + new Vector3(0, bob - sink, 0));
            // torso (mid body)
            Draw(renderer, Matrix.CreateScale(0.85f * dim, 1f, 0.55f * dim) * Matrix.CreateTranslation(0, 1.05f, 0) * root, _bodyTex, tint);
            // mossy chest growth
            Draw(renderer, Matrix.CreateScale(1.05f * dim, 0.22f, 0.6f) * Matrix.CreateTranslation(0, 1.62f, 0) * root, _mossTex, tint);
            // head
            Draw(renderer, Matrix.CreateScale(0.42f, 0.4f, 0.42f) * Matrix.CreateTranslation(0, 1.95f, 0) * root, _bodyTex, tint);
            // mossy skull cap
            Draw(renderer, Matrix.CreateScale(0.5f, 0.12f, 0.5f) * Matrix.CreateTranslation(0, 2.18f, 0) * root, _mossTex, tint);
            // arms
            Draw(renderer, Matrix.CreateScale(0.22f, 0.95f, 0.28f) * Matrix.CreateRotationX(stride) * Matrix.CreateTranslation(-0.62f, 1.15f, 0) * root, _bodyTex, tint);
            // Rotation comes before translation, so each arm swings about its own centre.
            Draw(renderer, Matrix.CreateScale(0.22f, 0.95f, 0.28f) * Matrix.CreateRotationX(-stride) * Matrix.CreateTranslation(0.62f, 1.15f, 0) * root, _bodyTex, tint);
            // legs
            Draw(renderer, Matrix.CreateScale(0.26f, 0.6f, 0.3f) * Matrix.CreateRotationX(-stride * 0.7f) * Matrix.CreateTranslation(-0.22f, 0.32f, 0) * root, _bodyTex, tint);
            Draw(renderer, Matrix.CreateScale(0.26f, 0.6f, 0.3f) * Matrix.CreateRotationX(stride * 0.7f) * Matrix.CreateTranslation(0.22f, 0.32f, 0) * root, _bodyTex, tint);
        }
    }

    /// <summary>Glowing rune eyes drawn as additive billboards.</summary>
    public void DrawGlows(BillboardRenderer billboards)
    {
        foreach (var e in Enemies)
        {
            if (!e.Alive) continue;
            var facing = Matrix.CreateRotationY(e.Facing);
            var right = Vector3.TransformNormal(Vector3.UnitX, facing);
            var fwd = Vector3.TransformNormal(-Vector3.UnitZ, facing);
            float bob = MathF.Sin(e.AnimPhase * 6f) * 0.06f;
            // Uses Draw's bob so the eyes follow the head; 0.24 forward puts them just past the
            // head's 0.21 half-depth.
            var head = e.Position + new Vector3(0, 1.95f + bob, 0) + fwd * 0.24f;
            // Orange while chasing, green while idle.
            var eyeColor = e.State == EnemyState.Chase ? new Color(255, 190, 60) : new Color(140, 220, 110);
            billboards.AddBillboard(head + right * 0.1f, 0.12f, eyeColor);
            billboards.AddBillboard(head - right * 0.1f, 0.12f, eyeColor);
        }
    }

    private void Draw(WorldRenderer r, Matrix world, Texture2D tex, Vector3 tint)
        => r.DrawMesh(_body, world, tex, 0f, tint);
}
