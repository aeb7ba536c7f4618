/*
 * Owns the projectiles spawned from spell definitions. Each Update applies spell gravity and
 * homing, moves the projectiles, leaves a particle trail and a frame light, and retires them on
 * age, level collision or enemy contact. Every retirement goes through Explode, which bursts
 * particles, pulses a light, may play an explosion sound and applies splash damage. Draw renders
 * each live projectile as two stacked billboards. The level, enemies, particles, lights and audio
 * are shared collaborators handed in at construction.
 */
using Microsoft.Xna.Framework;
using SpellCaster.Core;
using SpellCaster.Rendering;
using SpellCaster.World;

namespace SpellCaster.Combat;

public class ProjectileSystem
{
    readonly Level _level;
    readonly EnemySystem _enemies;
    readonly ParticleSystem _particles;
    readonly LightManager _lights;
    readonly AudioSystem _audio;
    readonly List<Projectile> _projectiles = new();

    public ProjectileSystem(Level level, EnemySystem enemies, ParticleSystem particles, LightManager lights,
        AudioSystem audio)
    {
        _level = level; _enemies = enemies; _particles = particles; _lights = lights; _audio = audio;
    }

    public void Spawn(Vector3 pos, Vector3 dir, SpellDef spell)
    {
        // dir is not normalized here, so its length scales the starting speed.
        _projectiles.Add(new Projectile { Position = pos, Velocity = dir * spell.Speed, Spell = spell });
    }

    public void Clear() => _projectiles.Clear();

    public void Update(float dt)
    {
        // Iterating backwards lets RemoveAt(i) drop a projectile without skipping the next one.
        for (int i = _projectiles.Count - 1; i >= 0; i--)
        {
            var p = _projectiles[i];
            var spell = p.Spell;
            p.Age += dt;
            if (spell.Gravity > 0) p.Velocity.Y -= spell.Gravity * dt;
            if (spell.Homing > 0)
            {
                var target = NearestEnemy(p.Position, 12f);
                if (target != null)
                {
                    // Steering blends the current heading with the direction to the target,
                    // weighted by Homing * dt. For Pollen Swarm at dt = 1/60 the weight is about
                    // 0.092, so the turn is gradual.
                    Vector3 toTarget = Vector3.Normalize(target.Center - p.Position);
                    Vector3 d = Vector3.Normalize(p.Velocity);
                    d = Vector3.Normalize(d + toTarget * spell.Homing * dt);
                    p.Velocity = d * spell.Speed;
                }
                p.Velocity += _particles.RandomDir() * 2.5f * dt * spell.Speed * 0.25f;   // pollen wobble
                // Renormalizing restores exactly spell.Speed after steering and wobble.
                p.Velocity = Vector3.Normalize(p.Velocity) * spell.Speed;
            }
            p.Position += p.Velocity * dt;

            // Each frame drops a trail particle that darkens 70% toward black, starts at 30% of
            // the spell size and lives 0.35.
            _particles.Emit(p.Position, _particles.RandomDir() * 0.3f, spell.Color, Color.Lerp(spell.Color, Color.Black, 0.7f),
                spell.Size * 0.3f, 0.03f, 0.35f);
            _lights.AddFrameLight(p.Position, spell.LightColor * 1.2f, 6f);

            // A projectile expires once its age passes 5 or when a sphere of radius 0.15 at its
            // position is blocked by the level.
            bool dead = p.Age > 5f || _level.SphereBlocked(p.Position, 0.15f);
            if (!dead)
            {
                // A direct hit is any living enemy within 0.8 of the projectile. Only the first in
                // list order is damaged, with knockback along the flight velocity.
                foreach (var e in _enemies.Enemies)
                    if (e.Alive && Vector3.DistanceSquared(p.Position, e.Center) < 0.8f * 0.8f) { _enemies.Damage(e, spell.Damage, p.Velocity, 4f); dead = true; break; }
            }
            if (dead) { Explode(p); _projectiles.RemoveAt(i); }
        }
    }

    /// <summary>
    /// Compares squared distances and returns null when no living enemy is strictly within maxDist.
    /// </summary>
    Enemy? NearestEnemy(Vector3 pos, float maxDist)
    {
        Enemy? best = null;
        float bestD = maxDist * maxDist;
        foreach (var e in _enemies.Enemies)
        {
            if (!e.Alive) continue;
            float d = Vector3.DistanceSquared(pos, e.Center);
            if (d < bestD) { bestD = d; best = e; }
        }
        return best;
    }

    void Explode(Projectile p)
    {
        var spell = p.Spell;
        // The burst count scales with size. Firebolt at 0.55 gives 28, Sunlance at 0.85 gives 43,
        // and Pollen Swarm at 0.28 gives 14.
        int n = (int)(28 * spell.Size / 0.55f);
        _particles.Burst(p.Position, n, 5f, spell.Color, Color.Lerp(spell.Color, Color.Black, 0.85f),
            spell.Size * 0.4f, 0.55f, 2f);
        // The light radius is 3.2 times the splash radius, so Firebolt's 2.2 gives about 7.04.
        _lights.AddPulse(p.Position, spell.LightColor * 2f, spell.SplashRadius * 3.2f, 0.4f);
        // Among the shown spells, only Sunlance exceeds this size.
        if (spell.Size > 0.7f) _audio.PlayExplosion();
        if (spell.SplashDamage > 0)
        {
            foreach (var e in _enemies.Enemies)
            {
                if (!e.Alive) continue;
                float d = Vector3.Distance(p.Position, e.Center);
                // Enemies within 0.8 are excluded, which matches the direct-hit radius, so the
                // enemy hit directly is not splashed as well.
                if (d < spell.SplashRadius && d > 0.8f)
                    _enemies.Damage(e, spell.SplashDamage, e.Center - p.Position, 3f);
            }
        }
    }

    public void Draw(BillboardRenderer billboards)
    {
        foreach (var p in _projectiles)
        {
            // A colored halo is drawn with a white core at 45% of its size.
            billboards.AddBillboard(p.Position, p.Spell.Size, p.Spell.Color);
            billboards.AddBillboard(p.Position, p.Spell.Size * 0.45f, Color.White);
        }
    }
}
