/*
 * Gathers textured quads into a fixed vertex array between Begin and End and draws them all with
 * one indexed call. Begin clears the batch and takes the camera's world-space right and up axes
 * from the inverted view matrix. AddBillboard and AddBeam build corner axes from those and hand
 * them to AddQuadAxes. End sets additive, depth-read state and draws. Begin must run before any
 * Add in a frame, or quads use the previous camera's axes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpellCaster.Core;

namespace SpellCaster.Rendering;

/// <summary>
/// Camera-facing quads and beams, collected per frame and drawn additively in one batch.
/// </summary>
public class BillboardRenderer
{
    private const int MaxQuads = 4096;

    private readonly GraphicsDevice _gd;
    private readonly BasicEffect _effect;
    private readonly VertexPositionColorTexture[] _verts = new VertexPositionColorTexture[MaxQuads * 4];
    /// <summary>
    /// 4096 quads need 16384 vertices, which still fits the 16-bit index range.
    /// </summary>
    private readonly short[] _indices = new short[MaxQuads * 6];
    private int _quadCount;

    private Vector3 _camRight;
    private Vector3 _camUp;

    public BillboardRenderer(GraphicsDevice gd)
    {
        _gd = gd;
        _effect = new BasicEffect(gd) { TextureEnabled = true, VertexColorEnabled = true, LightingEnabled = false, World = Matrix.Identity };
        // The index pattern is the same for every quad (corners 0,1,2 and 0,2,3), so it is built
        // once here.
        for (int i = 0; i < MaxQuads; i++)
        {
            _indices[i * 6 + 0] = (short)(i * 4 + 0);
            _indices[i * 6 + 1] = (short)(i * 4 + 1);
            _indices[i * 6 + 2] = (short)(i * 4 + 2);
            _indices[i * 6 + 3] = (short)(i * 4 + 0);
            _indices[i * 6 + 4] = (short)(i * 4 + 2);
            _indices[i * 6 + 5] = (short)(i * 4 + 3);
        }
    }

    public void Begin(FpsCamera cam)
    {
        _quadCount = 0;
        _effect.View = cam.View;
        _effect.Projection = cam.Projection;
        var inv = Matrix.Invert(cam.View);
        _camRight = inv.Right;
        _camUp = inv.Up;
    }

    public void AddBillboard(Vector3 center, float size, Color color)
        => AddQuadAxes(center, _camRight * size * 0.5f, _camUp * size * 0.5f, color);

    /// <summary>A quad defined by two half-extent axes around its center.</summary>
    public void AddQuadAxes(Vector3 center, Vector3 halfRight, Vector3 halfUp, Color color)
    {
        // Quads past the cap are dropped without notice.
        if (_quadCount >= MaxQuads) return;
        int v = _quadCount * 4;
        _verts[v + 0] = new VertexPositionColorTexture(center - halfRight + halfUp, color, new Vector2(0, 0));
        _verts[v + 1] = new VertexPositionColorTexture(center + halfRight + halfUp, color, new Vector2(1, 0));
        _verts[v + 2] = new VertexPositionColorTexture(center + halfRight - halfUp, color, new Vector2(1, 1));
        _verts[v + 3] = new VertexPositionColorTexture(center - halfRight - halfUp, color, new Vector2(0, 1));
        _quadCount++;
    }

    /// <summary>Thin beam between two points, oriented toward the camera.</summary>
    public void AddBeam(Vector3 a, Vector3 b, float thickness, Color color)
    {
        var dir = b - a;
        if (dir.LengthSquared() < 0.0001f) return;
        // Points along the camera's view axis.
        var facing = Vector3.Cross(_camRight, _camUp);
        // Side is perpendicular to both the beam and the view axis, so the ribbon's flat face
        // turns toward the camera. When the beam lies along the view axis the cross product
        // vanishes, and the camera right axis is used instead.
        var side = Vector3.Cross(Vector3.Normalize(dir), facing);
        if (side.LengthSquared() < 0.0001f) side = _camRight;
        side = Vector3.Normalize(side) * thickness * 0.5f;
        // The beam's half-length becomes the first half-axis and side the second, so the quad
        // spans exactly from a to b.
        AddQuadAxes((a + b) * 0.5f, (b - a) * 0.5f, side, color);
    }

    public void End(Texture2D texture)
    {
        if (_quadCount == 0) return;
        _gd.BlendState = BlendState.Additive;
        // Depth is tested against the world but not written, so glows hide behind walls yet never
        // hide each other; with additive blending, draw order doesn't matter.
        _gd.DepthStencilState = DepthStencilState.DepthRead;
        // Culling is off because the passed-in axes can give either winding.
        _gd.RasterizerState = RasterizerState.CullNone;
        _gd.SamplerStates[0] = SamplerState.PointClamp;
        _effect.Texture = texture;
        foreach (var pass in _effect.CurrentTechnique.Passes)
        {
            pass.Apply();
            _gd.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, _verts, 0, _quadCount * 4, _indices, 0, _quadCount * 2);
        }
        _quadCount = 0;
    }
}
