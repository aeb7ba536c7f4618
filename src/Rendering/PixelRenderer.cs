/*
 * Draws the scene into a 480×270 target and presents it scaled up through the post effect.
 * BeginLowRes redirects rendering to that target. EndAndPresent switches back to the back buffer
 * and draws the target into it, so each frame's world drawing must sit between the two. The
 * effect's fixed parameters are set once; DamageFlash is pushed on every present.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpellCaster.Rendering;

/// <summary>
/// Renders the world into a small fixed-size target and then blows it up to the window with
/// nearest-neighbor sampling, running the low-res post effect (color steps + dither +
/// damage flash) over the whole thing.
/// </summary>
public class PixelRenderer
{
    public const int Width = 480;
    public const int Height = 270;

    private readonly GraphicsDevice _gd;
    private readonly RenderTarget2D _target;
    private readonly SpriteBatch _sb;
    private readonly Effect _post;
    public float DamageFlash;

    public PixelRenderer(GraphicsDevice gd, Effect postEffect)
    {
        _gd = gd;
        _post = postEffect;
        _sb = new SpriteBatch(gd);
        // The target has its own 24-bit depth buffer, so 3D depth testing still works at low
        // resolution.
        _target = new RenderTarget2D(gd, Width, Height, false, SurfaceFormat.Color, DepthFormat.Depth24);
        _post.Parameters["SourceSize"].SetValue(new Vector2(Width, Height));
        _post.Parameters["Levels"].SetValue(7f);
        _post.Parameters["DitherStrength"].SetValue(0.55f);
    }

    /// <summary>
    /// Saves the low-res target itself at 480×270, not the scaled window image.
    /// </summary>
    public void SaveFrame(string path)
    {
        using var fs = File.Create(path);
        _target.SaveAsPng(fs, Width, Height);
    }

    public void BeginLowRes()
    {
        _gd.SetRenderTarget(_target);
        _gd.Clear(new Color(28, 26, 20));
    }

    public void EndAndPresent()
    {
        _gd.SetRenderTarget(null);
        _gd.Clear(Color.Black);

        var bounds = _gd.PresentationParameters.Bounds;
        // Integer scale factors keep every pixel the same size; below 1x the fractional fit is kept.
        float scale = MathHelper.Min(bounds.Width / (float)Width, bounds.Height / (float)Height);
        // Truncating keeps the multiple whole. A 1366×768 window fits 2.84× and becomes 2×, giving
        // a 960×540 image centred with 203- and 114-pixel borders.
        if (scale >= 1f) scale = (int)scale;
        int w = (int)(Width * scale), h = (int)(Height * scale);
        var dest = new Rectangle((bounds.Width - w) / 2, (bounds.Height - h) / 2, w, h);

        _post.Parameters["DamageFlash"].SetValue(DamageFlash);
        _sb.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.PointClamp, null, null, _post);
        _sb.Draw(_target, dest, Color.White);
        _sb.End();
    }
}
