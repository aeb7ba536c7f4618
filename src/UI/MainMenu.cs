using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpellCaster.Core;
using SpellCaster.Rendering;

namespace SpellCaster.UI;

/// <summary>
/// Main menu over the slowly orbiting hall that SpellGame draws behind it: New Game, Continue
/// (only with a saved wave above 1, showing that wave) and Quit.
/// </summary>
public class MainMenu
{
    public enum Result { None, NewGame, Continue, Quit }

    private readonly SpriteFont _font;
    private readonly Texture2D _pixel, _glow;
    private readonly MenuList _list = new();

    public MainMenu(GraphicsDevice gd, SpriteFont font)
    {
        _font = font;
        _pixel = ProceduralTextures.White(gd);
        _glow = ProceduralTextures.Glow(gd, 64);
    }

    /// <summary>Each time the menu is shown, the highlight starts on New Game.</summary>
    public void Open() => _list.Selected = 0;

    public Result Update(InputManager input, AudioSystem audio, bool hasContinue)
    {
        var items = Items(hasContinue);
        int chosen = _list.Update(input, audio, items.Length);
        return chosen < 0 ? Result.None : items[chosen];
    }

    private static Result[] Items(bool hasContinue) => hasContinue
        ? new[] { Result.NewGame, Result.Continue, Result.Quit }
        : new[] { Result.NewGame, Result.Quit };

    public void Draw(SpriteBatch sb, bool hasContinue, int wave)
    {
        int W = PixelRenderer.Width, H = PixelRenderer.Height;
        sb.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, null, null);
        // Darken the hall so the text reads, most of all behind the title.
        sb.Draw(_pixel, new Rectangle(0, 0, W, H), new Color(10, 13, 9) * 0.35f);
        sb.Draw(_glow, new Rectangle(W / 2 - 200, 10, 400, 110), new Color(10, 13, 9) * 0.8f);

        MenuList.DrawCentered(sb, _font, "SPELLCASTER", 28, 4, new Color(244, 226, 150));
        sb.Draw(_pixel, new Rectangle(W / 2 - 70, 80, 140, 1), new Color(180, 160, 100));
        MenuList.DrawCentered(sb, _font, "V E R D A N T   H A L L", 88, 1f, new Color(170, 200, 130));

        var labels = hasContinue
            ? new[] { "NEW GAME", $"CONTINUE - WAVE {wave}", "QUIT" }
            : new[] { "NEW GAME", "QUIT" };
        _list.Draw(sb, _font, _glow, labels, 140);

        MenuList.DrawCentered(sb, _font, "W/S MOVE   ENTER SELECT", H - 20, 1f, new Color(140, 134, 110));
        sb.End();
    }
}
