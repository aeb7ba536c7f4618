using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpellCaster.Core;
using SpellCaster.Rendering;

namespace SpellCaster.UI;

/// <summary>
/// Pause menu over the frozen game: Resume, switch combat/explore mode, switch fullscreen and
/// Quit to the main menu. SpellGame stays paused after a switch, so the rows show the new values;
/// pressing pause again resumes.
/// </summary>
public class PauseMenu : MenuScreen
{
    /// <summary>The values after None follow the order of the rows.</summary>
    public enum Result { None, Resume, ToggleMode, ToggleFullscreen, Quit }

    public PauseMenu(GraphicsDevice gd, SpriteFont font) : base(gd, font) { }

    public Result Update(InputManager input, AudioSystem audio)
    {
        if (input.PausePressed)
        {
            audio.PlaySelect();
            return Result.Resume;
        }
        int chosen = Navigate(input, audio, 4);
        return chosen < 0 ? Result.None : Result.Resume + chosen;
    }

    public void Draw(SpriteBatch sb, bool combatArmed, bool fullscreen)
    {
        int W = PixelRenderer.Width, H = PixelRenderer.Height;
        sb.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, null, null);
        sb.Draw(Pixel, new Rectangle(0, 0, W, H), new Color(10, 13, 9) * 0.6f);
        sb.Draw(Pixel, new Rectangle(W / 2 - 120, 60, 240, 1), new Color(180, 160, 100));
        DrawCentered(sb, Font, "PAUSED", 66, 2, new Color(244, 226, 150));
        sb.Draw(Pixel, new Rectangle(W / 2 - 120, 94, 240, 1), new Color(180, 160, 100));

        DrawRows(sb, new[]
        {
            "RESUME",
            combatArmed ? "MODE: COMBAT" : "MODE: EXPLORE",
            fullscreen ? "FULLSCREEN: ON" : "FULLSCREEN: OFF",
            "QUIT TO MENU",
        }, 112);
        sb.End();
    }
}
