using System;
using Microsoft.Xna.Framework.Audio;

namespace SpellCaster.Core;

/// <summary>
/// Every sound in the game, synthesized at startup straight into memory, so there are no audio assets.
/// Each spell gets its own cast cue (whoosh, zap, gust, rising beam, flutter), impacts layer noise over
/// a low thud, UI sounds are short pops, and a windy bed loops as ambience. Generators are plain static
/// functions plus a tiny mutable synth state.
/// </summary>
public class AudioSystem : IDisposable
{
    private const int Rate = 22050;
    private readonly SoundEffect _fire, _spark, _gale, _sunlance, _pollen, _explosion,
        _hit, _death, _hurt, _blip, _select, _chime, _wind;
    private SoundEffectInstance? _windLoop;

    public float MasterVolume = 0.55f;
    private readonly Random _rng = new();

    public AudioSystem()
    {
        // Spell casts — each spell gets its own cue.
        _fire = Render(0.30f, FireWhoosh);
        _spark = Render(0.14f, SparkZap);
        _gale = Render(0.55f, GaleWhoosh);
        _sunlance = Render(0.50f, SunlanceRise);
        _pollen = Render(0.32f, PollenFlutter);
        // Impacts — layered noise burst plus a low thud tail.
        _explosion = Render(0.70f, Explosion);
        _hit = Render(0.08f, Hit);
        _death = Render(0.60f, Death);
        _hurt = Render(0.25f, Hurt);
        // UI / meta — crisp arcade pops.
        _blip = Render(0.06f, Blip);
        _select = Render(0.12f, Select);
        _chime = Render(1.1f, Chime);
        // Background: a windy bed that loops seamlessly.
        _wind = RenderLoop(4.0f, Wind);
    }

    /// <summary>Start the looping wind ambience.</summary>
    public void StartAmbience()
    {
        _windLoop = _wind.CreateInstance();
        _windLoop.IsLooped = true;
        _windLoop.Volume = 0.16f * MasterVolume;
        _windLoop.Play();
    }

    public void PlayCast(Combat.SpellType type)
    {
        SoundEffect fx = type switch
        {
            Combat.SpellType.Firebolt => _fire,          // submerged whoosh
            Combat.SpellType.VerdantSpark => _spark,     // electrical zap
            Combat.SpellType.GaleBurst => _gale,         // gust with sweep
            Combat.SpellType.Sunlance => _sunlance,      // rising beam + charge
            _ => _pollen,                                // airy flutter
        };
        Play(fx, type == Combat.SpellType.VerdantSpark ? 0.45f : 0.70f);
    }
    public void PlayExplosion()   => Play(_explosion, 0.65f);
    public void PlayEnemyHit()    => Play(_hit, 0.5f);
    public void PlayEnemyDeath()  => Play(_death, 0.7f);
    public void PlayPlayerHurt()  => Play(_hurt, 0.8f);
    public void PlayBlip()        => Play(_blip, 0.5f);
    public void PlaySelect()      => Play(_select, 0.6f);
    public void PlayChime()       => _chime.Play(Math.Clamp(0.6f * MasterVolume, 0f, 1f), 0f, 0f);

    private void Play(SoundEffect fx, float volume)
    {
        float jitter = (float)(_rng.NextDouble() * 0.16 - 0.08);
        fx.Play(Math.Clamp(volume * MasterVolume, 0f, 1f), jitter, 0f);
    }

    private static SoundEffect Render(float dur, Generator g) => ToEffect(Generate(dur, g));

    /// <summary>Seamless loop: crossfade the clip's last 0.35 s into its first 0.35 s, then drop that head.</summary>
    private static SoundEffect RenderLoop(float dur, Generator g)
    {
        var samples = Generate(dur, g);
        int window = (int)(Rate * 0.35f);
        for (int i = 0; i < window; i++)
        {
            float t = i / (float)window;
            int tail = samples.Length - window + i;
            samples[tail] = samples[tail] * (1 - t) + samples[i] * t;
        }
        return ToEffect(samples[window..]);
    }

    private static float[] Generate(float dur, Generator g)
    {
        var s = new Synth();
        var samples = new float[(int)(dur * Rate)];
        for (int i = 0; i < samples.Length; i++) samples[i] = g(i / (float)Rate, dur, s);
        return samples;
    }

    private static SoundEffect ToEffect(float[] samples)
    {
        var bytes = new byte[samples.Length * 2];
        for (int i = 0; i < samples.Length; i++)
        {
            short v = (short)(Math.Clamp(samples[i], -1f, 1f) * 32767);
            bytes[i * 2] = (byte)(v & 0xFF);
            bytes[i * 2 + 1] = (byte)((v >> 8) & 0xFF);
        }
        return new SoundEffect(bytes, Rate, AudioChannels.Mono);
    }

    private class Synth { public float Lp, Phase; public Random Rng = new(12345);
        public float Noise() => (float)(Rng.NextDouble() * 2 - 1);
        public float Lowpass(float input, float alpha) => Lp += (input - Lp) * alpha; }
    private delegate float Generator(float t, float dur, Synth s);

    // ===== generators =====
    // Shaping toolkit used below: exponential decays (exp(-k*t)), fast attacks via min(1, t*c),
    // one-pole lowpass over noise, and sine/sawtooth pitch ramps.

    private static float FireWhoosh(float t, float dur, Synth s)
    {
        // Submerged whoosh: a rush of very low-passed noise under a small sub thud.
        float env = MathF.Exp(-7f * t) * MathF.Min(1f, t * 40f);
        float rush = s.Lowpass(s.Noise(), 0.18f) * env;
        float sub = MathF.Sin(MathF.Tau * 85f * t) * MathF.Exp(-20f * t) * 0.5f;
        return rush * 0.9f + sub;
    }
    private static float SparkZap(float t, float dur, Synth s)
    {
        float f = 1500f * MathF.Exp(-14f * t) + 220f; // fast downward chirp
        s.Phase += f / Rate;
        float ph = MathF.Sign(MathF.Sin(MathF.Tau * s.Phase));
        float env = MathF.Exp(-22f * t);
        float crackle = s.Noise() * env;
        return ph * env * 0.30f + crackle * 0.18f;
    }
    private static float GaleWhoosh(float t, float dur, Synth s)
    {
        // Wide low-passed noise gust that swells and fades.
        float env = MathF.Sin(MathF.PI * t / dur);
        return s.Lowpass(s.Noise(), 0.09f) * env * 1.4f;
    }
    private static float SunlanceRise(float t, float dur, Synth s)
    {
        float f = 90f + 420f * (t / dur); // rising beam frequency
        s.Phase += f / Rate;
        float tone = ((s.Phase - MathF.Floor(s.Phase)) * 2 - 1);
        float env = MathF.Exp(-5f * t) * MathF.Min(1f, t * 30f);
        float charge = s.Lowpass(s.Noise(), 0.2f) * env * 0.4f;
        return tone * env * 0.35f + charge;
    }
    private static float PollenFlutter(float t, float dur, Synth s)
    {
        float wobble = 0.55f + 0.45f * MathF.Sin(MathF.Tau * 26f * t);
        float env = MathF.Sin(MathF.PI * t / dur);
        return s.Lowpass(s.Noise(), 0.45f) * wobble * env * 0.5f;
    }
    private static float Explosion(float t, float dur, Synth s)
    {
        float lp = MathF.Max(0.05f, 0.5f - t * 0.7f); // muffles over time
        float env = MathF.Exp(-5f * t);
        float thud = MathF.Sin(MathF.Tau * 55f * t) * MathF.Exp(-8f * t) * 0.8f;
        return s.Lowpass(s.Noise(), lp) * env + thud;
    }
    private static float Hit(float t, float dur, Synth s) => s.Noise() * MathF.Exp(-45f * t) * 0.8f;
    private static float Death(float t, float dur, Synth s)
    {
        float thump = s.Lowpass(s.Noise(), 0.07f) * MathF.Exp(-4f * t) * 1.2f;
        float f = 180f * MathF.Exp(-3f * t) * t;
        float tone = MathF.Sin(MathF.Tau * f) * MathF.Exp(-5f * t) * 0.4f;
        return thump + tone;
    }
    private static float Hurt(float t, float dur, Synth s)
        => MathF.Sin(MathF.Tau * 130f * t) * MathF.Exp(-9f * t) * 0.70f
         + s.Lowpass(s.Noise(), 0.10f) * MathF.Exp(-12f * t) * 0.3f;
    private static float Blip(float t, float dur, Synth s)
        => MathF.Sin(MathF.Tau * 880f * t) * MathF.Sin(MathF.PI * t / dur) * 0.4f;
    private static float Select(float t, float dur, Synth s)
    {
        float f = t < dur * 0.5f ? 520 : 780;
        return MathF.Sin(MathF.Tau * f * t) * MathF.Sin(MathF.PI * t / dur) * 0.4f;
    }
    private static float Chime(float t, float dur, Synth s) // bright bell-like chime
    {
        float env = MathF.Exp(-3.2f * t) * MathF.Min(1f, t * 60f);
        return (MathF.Sin(MathF.Tau * 660f * t) * 0.5f
              + MathF.Sin(MathF.Tau * 990f * t) * 0.3f
              + MathF.Sin(MathF.Tau * 1320f * t) * 0.15f) * env;
    }
    private static float Wind(float t, float dur, Synth s)
        => s.Lowpass(s.Noise(), 0.045f) * 1.6f; // soft wind bed, looped as ambience

    public void Dispose()
    {
        _windLoop?.Dispose();
        foreach (var fx in new[] { _fire, _spark, _gale, _sunlance, _pollen, _explosion, _hit, _death, _hurt, _blip, _select, _chime, _wind })
            fx.Dispose();
    }
}
