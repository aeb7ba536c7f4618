using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpellCaster.Core;
using SpellCaster.Rendering;

namespace SpellCaster.UI;

/// <summary>
/// What MainMenu and PauseMenu share: a vertical list of rows whose highlight moves with a blip
/// and is chosen with a select sound, drawn centred on the low-res screen.
/// </summary>
public abstract class MenuScreen
{
    protected SpriteFont Font { get; }
    protected Texture2D Pixel { get; }
    private readonly Texture2D _glow;
    private int _selected;

    protected MenuScreen(GraphicsDevice gd, SpriteFont font)
    {
        Font = font;
        Pixel = ProceduralTextures.White(gd);
        _glow = ProceduralTextures.Glow(gd, 64);
    }

    /// <summary>Each time the menu is shown, the highlight starts on the first row.</summary>
    public void Open() => _selected = 0;

    /// <summary>Moves the highlight on up/down; returns the chosen row on select, else -1.</summary>
    protected int Navigate(InputManager input, AudioSystem audio, int count)
    {
        _selected = Math.Min(_selected, count - 1);
        if (input.MenuUpPressed) { _selected = (_selected + count - 1) % count; audio.PlayBlip(); }
        if (input.MenuDownPressed) { _selected = (_selected + 1) % count; audio.PlayBlip(); }
        if (!input.MenuSelectPressed) return -1;
        audio.PlaySelect();
        return _selected;
    }

    /// <summary>Draws the rows from y = top, 20 pixels apart, with a glow behind the highlighted one.</summary>
    protected void DrawRows(SpriteBatch sb, string[] labels, int top)
    {
        for (int i = 0; i < labels.Length; i++)
        {
            int y = top + i * 20;
            bool on = i == Math.Min(_selected, labels.Length - 1);
            if (on) sb.Draw(_glow, new Rectangle(PixelRenderer.Width / 2 - 110, y - 8, 220, 30), new Color(150, 120, 50) * 0.7f);
            DrawCentered(sb, Font, on ? "> " + labels[i] + " <" : labels[i], y, 1f,
                on ? new Color(250, 232, 160) : new Color(206, 214, 184));
        }
    }

    /// <summary>Text centred horizontally on the low-res screen, on a whole pixel; y is its top.</summary>
    internal static void DrawCentered(SpriteBatch sb, SpriteFont font, string text, int y, float scale, Color color)
    {
        var size = font.MeasureString(text) * scale;
        sb.DrawString(font, text, new Vector2((int)(PixelRenderer.Width / 2 - size.X / 2), y), color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
    }
}
