using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpellCaster.Combat;
using SpellCaster.Rendering;

namespace SpellCaster.UI;

/// <summary>
/// The caster's two pixel-art hands at the bottom of the view. They bob with movement and, when
/// SpellSystem.OnCast fires, thrust forward with a glow in the spell's colour: the right hand for
/// slot 0 (left mouse), the left for slot 1 (right mouse), both for the others.
/// </summary>
public class Hands
{
    private const float CastLen = 0.3f;
    private static readonly int[] FingerLengths = { 9, 12, 11, 8 };

    private readonly Texture2D _pixel, _glow;
    private float _bobPhase, _bob;
    private float _castT = CastLen;
    private Color _castColor;
    private bool _castLeft, _castRight;

    public Hands(GraphicsDevice gd, SpellSystem spells)
    {
        _pixel = ProceduralTextures.White(gd);
        _glow = ProceduralTextures.Glow(gd, 32);
        spells.OnCast += (spell, slot) =>
        {
            _castT = 0;
            _castColor = spell.Color;
            _castLeft = slot != 0;
            _castRight = slot != 1;
        };
    }

    public void Update(float dt, float moveAmount)
    {
        _bob = MathHelper.Lerp(_bob, MathF.Min(moveAmount, 1f), MathF.Min(dt * 8f, 1f));
        _bobPhase += dt * 9.5f * (0.3f + _bob);
        _castT = MathF.Min(_castT + dt, CastLen);
    }

    public void Draw(SpriteBatch sb)
    {
        // 0 -> 1 -> 0 over the cast
        float thrust = MathF.Sin(MathF.PI * _castT / CastLen);
        sb.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, null, null);
        DrawHand(sb, -1, _castLeft ? thrust : 0f, MathF.Sin(_bobPhase + MathF.PI));
        DrawHand(sb, 1, _castRight ? thrust : 0f, MathF.Sin(_bobPhase));
        sb.End();
    }

    /// <summary>One hand, drawn for the right side and mirrored for side = -1.</summary>
    private void DrawHand(SpriteBatch sb, int side, float thrust, float swing)
    {
        int cx = PixelRenderer.Width / 2 + side * (118 - (int)(40 * thrust)) + (int)(swing * 3 * _bob);
        int top = PixelRenderer.Height - 70 - (int)(26 * thrust) + (int)(MathF.Abs(swing) * 5 * _bob);
        var skin = new Color(222, 178, 136);
        var skinShade = new Color(176, 130, 96);

        // x is measured toward the outside of the view from the hand's centre line
        void Part(int x, int y, int w, int h, Color c)
            => sb.Draw(_pixel, new Rectangle(side > 0 ? cx + x : cx - x - w, top + y, w, h), c);

        Part(-16, 26, 34, 60, new Color(62, 92, 52));           // sleeve
        Part(-16, 24, 34, 4, new Color(206, 174, 92));          // cuff
        Part(-12, 8, 24, 18, skin);                              // palm
        Part(8, 8, 4, 18, skinShade);                            // palm edge
        for (int i = 0; i < FingerLengths.Length; i++)           // fingers
            Part(-12 + i * 6, 8 - FingerLengths[i], 5, FingerLengths[i], i % 2 == 0 ? skin : skinShade);
        Part(-18, 12, 6, 9, skinShade);                          // thumb, toward the centre

        if (thrust > 0)
        {
            int size = (int)(26 + 20 * thrust);
            sb.Draw(_glow, new Rectangle(cx - side * 2 - size / 2, top - 2 - size / 2, size, size), _castColor * thrust);
        }
    }
}
