/*
 * Gathers the point lights for one frame. Lights from AddFrameLight and fading pulses from
 * AddPulse are merged by Collect, which keeps only the WorldRenderer.MaxLights nearest the camera
 * when there are too many. Each Collect clears frame lights, so they must be re-added every frame.
 * Pulses persist until Update ages them out.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpellCaster.Rendering;

namespace SpellCaster.Combat;

/// <summary>Collects point lights from torches + temporary spell flashes; picks the 8 nearest.</summary>
public class LightManager
{
    private readonly List<PointLight> _frame = new();
    private struct TimedLight { public PointLight Light; public float Age, Life; }
    private readonly List<TimedLight> _timed = new();
    private readonly List<PointLight> _result = new();

    public void AddFrameLight(Vector3 pos, Vector3 color, float radius)
    {
        _frame.Add(new PointLight(pos, color, radius));
    }

    public void AddPulse(Vector3 pos, Vector3 color, float radius, float life)
    {
        _timed.Add(new TimedLight { Light = new PointLight(pos, color, radius), Age = 0, Life = life });
    }

    public void Update(float dt)
    {
        for (int i = _timed.Count - 1; i >= 0; i--)
        {
            var t = _timed[i]; t.Age += dt;
            // TimedLight is a struct, so the aged copy must be written back; a pulse is dropped
            // once its age reaches its life.
            if (t.Age >= t.Life) _timed.RemoveAt(i); else _timed[i] = t;
        }
    }

    public IReadOnlyList<PointLight> Collect(Vector3 cameraPos)
    {
        _result.Clear();
        _result.AddRange(_frame);
        foreach (var t in _timed)
        {
            // Brightness falls linearly; a 0.5 s pulse at age 0.25 is drawn at half colour.
            float fade = 1f - (t.Age / t.Life);
            var l = t.Light; l.Color *= fade; _result.Add(l);
        }
        _frame.Clear();
        if (_result.Count > WorldRenderer.MaxLights)
            _result.Sort((a, b) => Vector3.DistanceSquared(a.Position, cameraPos).CompareTo(Vector3.DistanceSquared(b.Position, cameraPos)));
        if (_result.Count > WorldRenderer.MaxLights)
            _result.RemoveRange(WorldRenderer.MaxLights, _result.Count - WorldRenderer.MaxLights);
        // The same list instance is refilled by the next Collect.
        return _result;
    }
}
