/*
 * Holds a fixed ring of 3000 particles. Emit, Burst and Beam write into it, Update ages and moves
 * the live ones, and Draw turns them into billboards. Emit writes at a wrapping cursor without
 * checking Alive, so heavy emission overwrites particles that are still live. Draw only reads what
 * Update leaves behind. Color, fade and size are all interpolated by the fraction of life a
 * particle has used.
 */
using Microsoft.Xna.Framework;
using SpellCaster.Rendering;

namespace SpellCaster.Combat;

/// <summary>
/// Age grows by each Update's dt until it reaches Life. Alive tells whether the slot is in use.
/// </summary>
public struct Particle
{
    public Vector3 Position;
    public Vector3 Velocity;
    public Color StartColor, EndColor;
    public float Size, EndSize;
    public float Life, Age;
    public float Gravity;
    public bool Alive;
}

/// <summary>Pooled billboard particles; rendering goes through the scene's BillboardRenderer.</summary>
public class ParticleSystem
{
    readonly Particle[] _pool = new Particle[3000];
    readonly Random _rng = new();
    int _next;

    public void Emit(Vector3 pos, Vector3 vel, Color start, Color end, float size, float endSize, float life,
        float gravity = 0f)
    {
        // The slot written is the one emitted 3000 calls earlier, whether or not that particle is
        // still alive.
        ref var p = ref _pool[_next];
        _next = (_next + 1) % _pool.Length;
        p.Position = pos; p.Velocity = vel;
        p.StartColor = start; p.EndColor = end;
        p.Size = size; p.EndSize = endSize; p.Life = life; p.Age = 0;
        p.Gravity = gravity; p.Alive = true;
    }

    public void Burst(Vector3 pos, int count, float speed, Color start, Color end, float size, float life, float gravity = 0f)
    {
        for (int i = 0; i < count; i++)
        {
            Vector3 dir = RandomDir();
            // Speed is scaled by a random factor in [0.4, 1.0), and size and life by factors in
            // [0.6, 1.4). Every particle shrinks toward 15% of the base size.
            float spd = speed * (0.4f + 0.6f * (float)_rng.NextDouble());
            Emit(pos, dir * spd, start, end, size * (0.6f + 0.8f * (float)_rng.NextDouble()), size * 0.15f,
                life * (0.6f + 0.8f * (float)_rng.NextDouble()), gravity);
        }
    }

    /// <summary>Jittered beam of bright points between two positions.</summary>
    public void Beam(Vector3 a, Vector3 b, int count, Color start, Color end, float size, float life, float jitter = 0.12f)
    {
        for (int i = 0; i < count; i++)
        {
            float t = (float)_rng.NextDouble();
            // Each point sits at a uniform random fraction of the way from a to b. It is pushed up
            // to jitter away in a random direction and drifts slowly at speed 0.4.
            Vector3 pos = Vector3.Lerp(a, b, t) + RandomDir() * jitter;
            Emit(pos, RandomDir() * 0.4f, start, end, size, size * 0.2f, life);
        }
    }

    /// <summary>
    /// Gives a uniform unit vector on the sphere. u is a random azimuth and v a height in [-1, 1),
    /// and the ring radius is s = sqrt(1 - v²). For example, v = 0.6 gives s = 0.8.
    /// </summary>
    public Vector3 RandomDir()
    {
        double u = _rng.NextDouble() * Math.PI * 2;
        double v = _rng.NextDouble() * 2 - 1;
        double s = Math.Sqrt(1 - v * v);
        return new Vector3((float)(s * Math.Cos(u)), (float)v, (float)(s * Math.Sin(u)));
    }

    public void Update(float dt)
    {
        for (int i = 0; i < _pool.Length; i++)
        {
            ref var p = ref _pool[i];
            if (!p.Alive) continue;
            p.Age += dt;
            // A particle dies as soon as its age reaches Life, before it moves, so Draw only ever
            // sees t below 1.
            if (p.Age >= p.Life) { p.Alive = false; continue; }
            // Velocity is updated before position, and gravity only pulls Y downward.
            p.Velocity.Y -= p.Gravity * dt;
            p.Position += p.Velocity * dt;
        }
    }

    public void Draw(BillboardRenderer billboards)
    {
        for (int i = 0; i < _pool.Length; i++)
        {
            ref var p = ref _pool[i];
            if (!p.Alive) continue;
            float t = p.Age / p.Life;
            Color c = Color.Lerp(p.StartColor, p.EndColor, t);
            float fade = 1f - t * t;                         // quick bright, long dim tail
            // Color multiplication scales alpha as well. At t = 0.5 the fade is 0.75.
            c = c * fade;
            float size = MathHelper.Lerp(p.Size, p.EndSize, t);
            billboards.AddBillboard(p.Position, size, c);
        }
    }
}
