/*
 * SpellDef holds per-spell tuning as shared static instances. SpellSystem maps five slots to them,
 * keeps per-slot cooldown timers and dispatches casts from input. Firebolt, Sunlance and Pollen
 * Swarm become projectiles through ProjectileSystem. Verdant Spark is an instant ray hit and Gale
 * Burst a radial knockback around the player, both resolved here with direct damage, particles and
 * light pulses. Each successful cast raises OnCast with the definition and slot index.
 */
using System;
using Microsoft.Xna.Framework;
using SpellCaster.Core;
using SpellCaster.Rendering;
using SpellCaster.World;

namespace SpellCaster.Combat;

public enum SpellType { Firebolt, VerdantSpark, GaleBurst, Sunlance, PollenSwarm }

/// <summary>
/// A zero value switches a feature off: Gravity 0 skips the drop, Homing 0 skips steering, and
/// SplashDamage 0 skips splash damage.
/// </summary>
public class SpellDef
{
    public SpellType Type;
    public string Name = "";
    public float Cooldown;
    public Color Color;            // particle/billboard color
    public Vector3 LightColor;     // light pulse color
    public float Speed, Gravity, Homing, Size;
    public int Damage, SplashDamage;
    public float SplashRadius;

    /// <summary>
    /// Flies straight at 17, dealing 2 on a direct hit plus 1 splash within 2.2.
    /// </summary>
    public static readonly SpellDef Firebolt = new()
    {
        Type = SpellType.Firebolt, Name = "Firebolt", Cooldown = 0.45f, Color = new Color(255, 150, 40),
        LightColor = new Vector3(1f, 0.55f, 0.15f), Speed = 17f, Size = 0.55f, Damage = 2,
        SplashRadius = 2.2f, SplashDamage = 1
    };
    /// <summary>
    /// Verdant Spark and Gale Burst set only identity, cooldown and colors. Their casts below never
    /// spawn them as projectiles, so their speed and damage fields stay zero.
    /// </summary>
    public static readonly SpellDef VerdantSpark = new()
    {
        Type = SpellType.VerdantSpark, Name = "Verdant Spark", Cooldown = 0.22f, Color = new Color(150, 255, 90),
        LightColor = new Vector3(0.5f, 1f, 0.3f)
    };
    public static readonly SpellDef GaleBurst = new()
    {
        Type = SpellType.GaleBurst, Name = "Gale Burst", Cooldown = 1.4f, Color = new Color(140, 220, 255),
        LightColor = new Vector3(0.5f, 0.8f, 1f)
    };
    /// <summary>
    /// Gravity 8.5 makes this a lobbed shot, and its size of 0.85 triggers the explosion sound.
    /// </summary>
    public static readonly SpellDef Sunlance = new()
    {
        Type = SpellType.Sunlance, Name = "Sunlance", Cooldown = 1.8f, Color = new Color(255, 226, 110),
        LightColor = new Vector3(1f, 0.85f, 0.35f), Speed = 14f, Gravity = 8.5f, Size = 0.85f, Damage = 3,
        SplashRadius = 3.6f, SplashDamage = 2
    };
    /// <summary>
    /// Slow and homing with no splash damage. Its SplashRadius still sizes the explosion light,
    /// giving 1.1 * 3.2 = 3.52.
    /// </summary>
    public static readonly SpellDef PollenSwarm = new()
    {
        Type = SpellType.PollenSwarm, Name = "Pollen Swarm", Cooldown = 1.1f, Color = new Color(240, 140, 255),
        LightColor = new Vector3(0.85f, 0.45f, 0.95f), Speed = 7.5f, Homing = 5.5f, Size = 0.28f, Damage = 1,
        SplashRadius = 1.1f, SplashDamage = 0
    };
}

/// <summary>5 magic slots with per-slot cooldown timers.</summary>
public class SpellSystem
{
    public const int SlotCount = 5;
    /// <summary>
    /// The index order matches the case numbers in Cast and the slot passed to OnCast.
    /// </summary>
    public static readonly SpellDef[] Slots =
    {
        SpellDef.Firebolt, SpellDef.VerdantSpark, SpellDef.GaleBurst, SpellDef.Sunlance, SpellDef.PollenSwarm
    };

    readonly ProjectileSystem _projectiles;
    readonly EnemySystem _enemies;
    readonly ParticleSystem _particles;
    readonly LightManager _lights;
    readonly Random _rng = new();

    /// <summary>
    /// Remaining cooldown per slot, counting down to zero.
    /// </summary>
    readonly float[] _cooldowns = new float[SlotCount];

    public event Action<SpellDef, int>? OnCast;

    public SpellSystem(ProjectileSystem projectiles, EnemySystem enemies, ParticleSystem particles, LightManager lights)
    {
        _projectiles = projectiles; _enemies = enemies; _particles = particles; _lights = lights;
    }

    /// <summary>
    /// Returns 1 right after a cast and 0 when the slot is ready. Firebolt with 0.15 remaining
    /// gives 0.15 / 0.45 ≈ 0.33. slot must be 0–4.
    /// </summary>
    public float CooldownFraction(int slot) => Math.Clamp(_cooldowns[slot] / Slots[slot].Cooldown, 0f, 1f);

    public void Update(float dt, InputManager input, FpsCamera cam, Player player)
    {
        // Cooldowns tick down before the alive check, so they keep recovering while the player is
        // dead.
        for (int i = 0; i < SlotCount; i++) _cooldowns[i] = MathF.Max(0, _cooldowns[i] - dt);
        if (!player.Alive) return;

        // Slots 0 and 1 repeat while held, limited only by cooldown, while slots 2–4 fire once per
        // press.
        if (input.Cast1Held) Cast(0, cam, player);
        if (input.Cast2Held) Cast(1, cam, player);
        if (input.Cast3Pressed) Cast(2, cam, player);
        if (input.Cast4Pressed) Cast(3, cam, player);
        if (input.Cast5Pressed) Cast(4, cam, player);
    }

    public void Cast(int slot, FpsCamera cam, Player player)
    {
        if (!player.Alive) return;
        // TryCooldown both checks the timer and restarts it, so a rejected cast leaves the running
        // timer untouched.
        if (!TryCooldown(slot)) return;
        switch (slot)
        {
            case 0: CastFirebolt(cam); break;
            case 1: CastVerdantSpark(cam); break;
            case 2: CastGaleBurst(player); break;
            case 3: CastSunlance(cam); break;
            case 4: CastPollenSwarm(cam); break;
        }
    }

    bool TryCooldown(int slot)
    {
        if (_cooldowns[slot] > 0) return false;
        _cooldowns[slot] = Slots[slot].Cooldown;
        return true;
    }

    /// <summary>
    /// The spawn point sits half a unit ahead of the camera and 0.18 below it.
    /// </summary>
    Vector3 MuzzlePos(FpsCamera cam) => cam.Position + cam.Forward * 0.5f - new Vector3(0, 0.18f, 0);

    void CastFirebolt(FpsCamera cam)
    {
        _projectiles.Spawn(MuzzlePos(cam), cam.Forward, SpellDef.Firebolt);
        OnCast?.Invoke(SpellDef.Firebolt, 0);
    }

    void CastVerdantSpark(FpsCamera cam)
    {
        var d = SpellDef.VerdantSpark;
        Vector3 origin = MuzzlePos(cam);
        var target = _enemies.Raycast(cam.Position, cam.Forward, 24f, out var tDist);
        // The beam end lies tDist along the view ray whether or not an enemy was found.
        Vector3 end = cam.Position + cam.Forward * tDist;
        if (target != null)
        {
            _enemies.Damage(target, 1, cam.Forward, 1.5f);
            _particles.Burst(end, 8, 2f, d.Color, Color.Lerp(d.Color, Color.Black, 0.8f), 0.12f, 0.3f);
        }
        // Jagged green beam as a trail of jittered points.
        Vector3 prev = origin;
        // The beam is built from five segments. Interior points are jittered by up to 0.18, and
        // the last stays exactly on end so the beam lands on its target.
        for (int i = 1; i <= 5; i++)
        {
            float u = i / 5f;
            Vector3 p = Vector3.Lerp(origin, end, u);
            if (i < 5) p += _particles.RandomDir() * 0.18f;
            _particles.Beam(prev, p, 4, d.Color, Color.Lerp(d.Color, Color.White, 0.5f), 0.09f, 0.18f, 0.04f);
            prev = p;
        }
        _lights.AddPulse(Vector3.Lerp(origin, end, 0.5f), d.LightColor, 7f, 0.15f);
        _lights.AddPulse(end, d.LightColor * 1.5f, 4f, 0.2f);
        OnCast?.Invoke(d, 1);
    }

    void CastGaleBurst(Player player)
    {
        var d = SpellDef.GaleBurst;
        // The blast is centered one unit above the player's position.
        Vector3 center = player.Position + new Vector3(0, 1f, 0);
        foreach (var e in _enemies.Enemies)
        {
            if (!e.Alive) continue;
            float dist = Vector3.Distance(center, e.Center);
            if (dist < 4.5f)
                _enemies.Damage(e, 1, e.Center - center, 11f * (1f - dist / 4.5f) + 4f);
        }
        for (int i = 0; i < 48; i++)
        {
            // 48 particles are spaced 7.5 degrees apart around a horizontal ring and move outward
            // at 9 with a slight lift.
            float u = i / 48f * MathF.Tau;
            Vector3 dir = new(MathF.Cos(u), 0f, MathF.Sin(u));
            _particles.Emit(center + dir * 0.4f, dir * 9f + new Vector3(0, 0.6f, 0), d.Color,
                Color.Lerp(d.Color, Color.Black, 0.7f), 0.2f, 0.05f, 0.45f);
        }
        _particles.Burst(center, 20, 3f, Color.White, d.Color, 0.15f, 0.3f);
        _lights.AddPulse(center, d.LightColor * 2f, 9f, 0.45f);
        OnCast?.Invoke(d, 2);
    }

    void CastSunlance(FpsCamera cam)
    {
        // Adding 0.22 up before normalizing tilts the aim upward so the gravity lob arcs toward
        // the crosshair.
        Vector3 dir = Vector3.Normalize(cam.Forward + Vector3.Up * 0.22f);
        _projectiles.Spawn(MuzzlePos(cam), dir, SpellDef.Sunlance);
        OnCast?.Invoke(SpellDef.Sunlance, 3);
    }

    void CastPollenSwarm(FpsCamera cam)
    {
        var d = SpellDef.PollenSwarm;
        // Six projectiles each get their own random direction jitter, a start offset of up to 0.1
        // and an upward bias of up to 0.15. OnCast fires once for the whole volley.
        for (int i = 0; i < 6; i++)
        {
            Vector3 jitter = _particles.RandomDir() * 0.25f;
            Vector3 dir = Vector3.Normalize(cam.Forward + jitter + Vector3.Up * (float)(_rng.NextDouble() * 0.15));
            _projectiles.Spawn(MuzzlePos(cam) + jitter * 0.4f, dir, d);
        }
        OnCast?.Invoke(d, 4);
    }
}
