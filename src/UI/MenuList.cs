using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpellCaster.Core;
using SpellCaster.Rendering;

namespace SpellCaster.UI;

/// <summary>
/// The vertical item list that MainMenu and PauseMenu share: the highlighted row, moved with a
/// blip and chosen with a select sound, drawn centred on the low-res screen.
/// </summary>
internal class MenuList
{
    public int Selected;

    /// <summary>Moves the highlight on up/down; returns the chosen row on select, else -1.</summary>
    public int Update(InputManager input, AudioSystem audio, int count)
    {
        Selected = Math.Min(Selected, count - 1);
        if (input.MenuUpPressed) { Selected = (Selected + count - 1) % count; audio.PlayBlip(); }
        if (input.MenuDownPressed) { Selected = (Selected + 1) % count; audio.PlayBlip(); }
        if (!input.MenuSelectPressed) return -1;
        audio.PlaySelect();
        return Selected;
    }

    /// <summary>Draws the rows from y = top, 20 pixels apart, with a glow behind the highlighted one.</summary>
    public void Draw(SpriteBatch sb, SpriteFont font, Texture2D glow, string[] labels, int top)
    {
        for (int i = 0; i < labels.Length; i++)
        {
            int y = top + i * 20;
            bool on = i == Math.Min(Selected, labels.Length - 1);
            if (on) sb.Draw(glow, new Rectangle(PixelRenderer.Width / 2 - 110, y - 8, 220, 30), new Color(150, 120, 50) * 0.7f);
            DrawCentered(sb, font, on ? "> " + labels[i] + " <" : labels[i], y, 1f,
                on ? new Color(250, 232, 160) : new Color(160, 172, 140));
        }
    }

    /// <summary>Text centred horizontally on the low-res screen; y is the top of the text.</summary>
    public static void DrawCentered(SpriteBatch sb, SpriteFont font, string text, int y, float scale, Color color)
    {
        var size = font.MeasureString(text) * scale;
        sb.DrawString(font, text, new Vector2((int)(PixelRenderer.Width / 2 - size.X / 2), y), color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
    }
}
