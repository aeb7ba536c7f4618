/*
 * Moves the player on the ground plane from camera-relative input with collision, tracks health
 * with delayed regeneration, and handles death and respawn. Enemies call TakeDamage, which sets
 * the flash, knockback and regen delay that Update then decays. After death, Update waits 2.5
 * seconds, restores health and position, and raises OnRespawn.
 */
using System;
using Microsoft.Xna.Framework;
using SpellCaster.World;

namespace SpellCaster.Core;

public class Player
{
    public Vector3 Position;
    public int Health { get; private set; } = MaxHealth;
    public const int MaxHealth = 100;
    public bool Alive => Health > 0;
    public float DamageFlash;
    public float DeathTimer;

    private readonly Level _level;
    private Vector3 _knockback;
    private float _regenDelay;
    private static readonly Vector3 Half = new Vector3(0.35f, 0.85f, 0.35f);
    private const float WalkSpeed = 4.4f;
    private const float SprintSpeed = 6.8f;

    public Player(Level level)
    {
        _level = level;
        Position = level.PlayerSpawn;
    }

    public void Update(float dt, InputManager input, FpsCamera cam)
    {
        // Falls from 1 to 0 in about 0.45 s.
        DamageFlash = MathF.Max(0, DamageFlash - dt * 2.2f);
        if (!Alive)
        {
            DeathTimer += dt;
            if (DeathTimer > 2.5f) Respawn();
            cam.BobAmount = 0;
            return;
        }

        float speed = input.Sprint ? SprintSpeed : WalkSpeed;
        // Cross(FlatForward, Up) is the flat right vector; facing -Z it gives +X.
        var wish = cam.FlatForward * input.MoveAxis.Y + Vector3.Cross(cam.FlatForward, Vector3.Up) * input.MoveAxis.X;
        if (wish.LengthSquared() > 1f) wish.Normalize();

        // knockback decays
        _knockback *= MathF.Pow(0.01f, dt);
        var vel = wish * speed + _knockback;
        Position = _level.MoveWithCollision(Position, vel * dt, Half);
        Position.Y = 0;

        cam.BobAmount = MathHelper.Lerp(cam.BobAmount, MathF.Min(input.MoveAxis.Length(), 1f), dt * 8f);

        // mild regen after a while
        _regenDelay -= dt;
        // A hit sets a 4 s wait, after which 1 HP returns every 0.35 s, so 86 back to 100 takes
        // about 4.9 s more.
        if (_regenDelay <= 0 && Health < MaxHealth)
        {
            _regenDelay = 0.35f;
            Health = Math.Min(MaxHealth, Health + 1);
        }
    }

    public event Action OnDamaged;

    public void TakeDamage(int amount, Vector3 fromDir)
    {
        // Hits on a dead player are ignored, so DeathTimer is not restarted.
        if (!Alive) return;
        Health = Math.Max(0, Health - amount);
        DamageFlash = 1f;
        // With the unit direction an enemy passes, this adds a 5 units/s push.
        _knockback += fromDir * 5.0f;
        _regenDelay = 4f;
        if (Health == 0) DeathTimer = 0;
        OnDamaged?.Invoke();
    }

    private void Respawn()
    {
        ResetForNewRun();
        OnRespawn?.Invoke();
    }

    public void ResetForNewRun()
    {
        Health = MaxHealth;
        Position = _level.PlayerSpawn;
        _knockback = Vector3.Zero;
        DamageFlash = 0;
        DeathTimer = 0;
    }

    public event Action OnRespawn;
}
