/*
 * Runs a two-card intro sequence and draws it at the low-res size of PixelRenderer. Update
 * advances a shared timer and drifts the motes. It moves the phase forward on any activate press,
 * or when the studio card's time runs out. Skip is the single place that changes phase, resets the
 * timer and plays the phase sound. Draw reads the same phase and timer to pick the fade alpha and
 * which card to render, and Done tells the caller when to move on.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpellCaster.Core;
using SpellCaster.Rendering;

namespace SpellCaster.UI;

/// <summary>
/// Title sequence: studio card with a sigil, then the game title over drifting motes, drawn at
/// the same low resolution as the rest of the UI.
/// </summary>
public class SplashScreen
{
    private enum Phase { Studio, Title, Done }

    private readonly SpriteFont _font;
    private readonly Texture2D _pixel, _glow;
    private readonly AudioSystem _audio;
    private Phase _phase = Phase.Studio;
    private float _t;
    private bool _chimed;

    private const float StudioLen = 3.0f;
    private const float TitleLen = 3.4f;
    public bool Done => _phase == Phase.Done;

    /// <summary>
    /// Fixed seed, so the mote layout and colours come out the same on every run.
    /// </summary>
    private readonly Random _rng = new(7);
    /// <summary>
    /// Speck is a struct, so Update changes each element in place through the array index.
    /// </summary>
    private readonly Speck[] _specks = new Speck[46];

    public SplashScreen(GraphicsDevice gd, SpriteFont font, AudioSystem audio)
    {
        _font = font; _audio = audio;
        _pixel = ProceduralTextures.White(gd);
        _glow = ProceduralTextures.Glow(gd, 64);
        for (int i = 0; i < _specks.Length; i++) _specks[i] = MakeSpeck(true);
    }

    /// <summary>
    /// With anywhere true the speck starts at a random point on screen, which fills the array at
    /// start. Otherwise it starts at y 274, just below the 270-pixel bottom edge, so respawned
    /// motes rise into view. Vertical speed is always upward at 6 to 16 pixels per second, with a
    /// horizontal drift of up to 3 either way.
    /// </summary>
    private Speck MakeSpeck(bool anywhere)
    {
        float x = (float)_rng.NextDouble() * PixelRenderer.Width;
        float y = anywhere ? (float)_rng.NextDouble() * PixelRenderer.Height : 274;
        Color[] cs = { new(150, 190, 90), new(220, 190, 100), new(96, 140, 70) };
        return new Speck
        {
            Pos = new Vector2(x, y),
            Vel = new Vector2((float)(_rng.NextDouble() - 0.5) * 6, -(6 + (float)_rng.NextDouble() * 10)),
            Color = cs[_rng.Next(cs.Length)],
            Size = _rng.Next(1, 3),
        };
    }

    public void Update(float dt, InputManager input)
    {
        _t += dt;
        // The chime sounds once, on the first update, for the studio card; Skip plays it again on
        // the switch to the title.
        if (!_chimed) { _audio.PlayChime(); _chimed = true; }

        for (int i = 0; i < _specks.Length; i++)
        {
            _specks[i].Pos += _specks[i].Vel * dt;
            // Each speck sways with its own phase offset i, so they don't move in step.
            _specks[i].Vel.X += MathF.Sin(_t * 1.3f + i) * 2f * dt;
            // Once a speck is more than 4 pixels above the top it is replaced by a fresh one from
            // the bottom, so the count stays at 46.
            if (_specks[i].Pos.Y < -4) _specks[i] = MakeSpeck(false);
        }

        // The studio card advances itself at 3 seconds, exactly when its envelope has faded to
        // zero; the title card waits for input.
        if (input.AnyActivatePressed || (_phase == Phase.Studio && _t >= StudioLen)) Skip();
    }

    public void Skip()
    {
        // Resetting _t restarts the title's fade-in and its prompt delay; a Skip once Done changes
        // nothing.
        if (_phase == Phase.Studio) { _phase = Phase.Title; _t = 0; _audio.PlayChime(); }
        else if (_phase == Phase.Title) { _phase = Phase.Done; _audio.PlaySelect(); }
    }

    /// <summary>
    /// Fades in over the first 0.5 s and out over the last 0.6 s, taking whichever is smaller,
    /// clamped to 0..1. With len 3.0: t 0.25 gives 0.5, t 1.5 gives 1, t 2.7 gives 0.5 and t 3.0
    /// gives 0.
    /// </summary>
    private static float Envelope(float t, float len)
        => MathHelper.Clamp(MathF.Min(t / 0.5f, (len - t) / 0.6f), 0f, 1f);

    public void Draw(SpriteBatch sb)
    {
        int W = PixelRenderer.Width;
        int H = PixelRenderer.Height;
        sb.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, null, null);
        sb.Draw(_pixel, new Rectangle(0, 0, W, H), new Color(10, 13, 9));

        // The title card only fades in, over 0.5 s, and then stays fully opaque.
        float a = _phase == Phase.Studio ? Envelope(_t, StudioLen) : MathHelper.Clamp(_t / 0.5f, 0f, 1f);
        if (_phase == Phase.Done) a = 0;

        // backdrop glow and drifting motes
        sb.Draw(_glow, new Vector2(W / 2f, H / 2f), null, new Color(70, 60, 24) * a, 0, new Vector2(_glow.Width / 2f, _glow.Height / 2f), 7.5f, SpriteEffects.None, 0);
        foreach (var s in _specks)
            sb.Draw(_pixel, new Rectangle((int)s.Pos.X, (int)s.Pos.Y, s.Size, s.Size), s.Color * (0.55f * MathF.Min(a + 0.3f, 1)));

        if (_phase == Phase.Studio)
        {
            DrawSigil(sb, W / 2, H / 2 - 42, new Color(170, 210, 110) * a);
            DrawCentered(sb, "THORNWICK", H / 2 - 16, 3, new Color(228, 196, 112) * a);
            DrawCentered(sb, "p r e s e n t s", H / 2 + 26, 1f, new Color(150, 158, 122) * a);
        }
        else if (_phase == Phase.Title)
        {
            DrawCentered(sb, "SPELLCASTER", H / 2 - 34, 4, new Color(244, 226, 150) * a);
            sb.Draw(_pixel, new Rectangle(W / 2 - 70, H / 2 + 14, 140, 1), new Color(180, 160, 100) * a);
            DrawCentered(sb, "V E R D A N T   H A L L", H / 2 + 24, 1f, new Color(170, 200, 130) * a);
            // The prompt appears 1.2 s into the title and pulses between zero and full alpha about
            // every 1.57 s.
            if (_t > 1.2f)
            {
                float blink = 0.5f + 0.5f * MathF.Sin(_t * 4);
                DrawCentered(sb, "PRESS ANY KEY", H - 36, 1f, new Color(140, 134, 110) * (a * blink));
            }
        }
        sb.End();
    }

    private void DrawCentered(SpriteBatch sb, string text, int y, float scale, Color color)
        => MenuScreen.DrawCentered(sb, _font, text, y, scale, color);

    // A small pixel-art sigil: a stepped glyph on a stand drawn out of squares.
    private void DrawSigil(SpriteBatch sb, int cx, int cy, Color c)
    {
        // stepped glyph
        for (int i = 0; i < 5; i++)
        {
            // Row widths come out 1, 2, 3, 3, 2 units. Each unit is 4 pixels wide and each row 2
            // pixels tall, so the shape is 10 pixels tall starting 4 pixels above cy.
            int w = (i < 3 ? i + 1 : 5 - i + 1);
            sb.Draw(_pixel, new Rectangle(cx - w * 2, cy + i * 2 - 4, w * 4, 2), c);
        }
        // c has already been multiplied by the fade alpha, so c.A / 255 carries that fade over to
        // the stand's own colour.
        sb.Draw(_pixel, new Rectangle(cx - 1, cy + 6, 2, 5), new Color(120, 96, 60) * (c.A / 255f));
    }

    private struct Speck { public Vector2 Pos, Vel; public Color Color; public int Size; }
}
