/*
 * Collects world geometry on the CPU and uploads it to GPU buffers. AddQuad and AddBox append
 * vertices and indices to shared lists, computing a normal and tiled UVs per quad. Build copies
 * whatever has accumulated into a Mesh. The lists are never cleared, so a second Build includes
 * everything added before it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpellCaster.Rendering;

/// <summary>
/// Owns the two GPU buffers; disposing it releases both.
/// </summary>
public class Mesh : System.IDisposable
{
    public VertexBuffer Vertices;
    public IndexBuffer Indices;
    public int PrimitiveCount;
    public void Dispose() { Vertices?.Dispose(); Indices?.Dispose(); }
}

/// <summary>
/// Small helper for constructing world geometry. Quads are described by their four corners
/// (clockwise seen from the front) and tile their UVs at the given texels per meter.
/// </summary>
public class MeshBuilder
{
    private readonly List<VertexPositionNormalTexture> _verts = new();
    private readonly List<int> _indices = new();

    public int VertexCount => _verts.Count;

    public void AddQuad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, float texelsPerMeter = 0.5f)
    {
        // For corners given clockwise from the front, this cross product points out of the front
        // face; for the box's +Z face it works out to (0, 0, dx·dy).
        var n = Vector3.Normalize(Vector3.Cross(c - a, b - a));
        // Texture coordinates run along the quad's first edge and across it.
        var across = b - a; float aw = across.Length(); across /= aw;
        var up = Vector3.Normalize(Vector3.Cross(n, across));
        int i0 = _verts.Count;
        foreach (var p in new[] { a, b, c, d })
        {
            var r = p - a;
            // Each corner's distance from a, along and across the first edge, is scaled by
            // texelsPerMeter. A 4 m wide wall at 0.5 gets U from 0 to 2, so the texture repeats
            // twice.
            var uv = new Vector2(Vector3.Dot(r, across), Vector3.Dot(r, up)) * texelsPerMeter;
            _verts.Add(new VertexPositionNormalTexture(p, n, uv));
        }
        _indices.Add(i0); _indices.Add(i0 + 1); _indices.Add(i0 + 2);
        _indices.Add(i0); _indices.Add(i0 + 2); _indices.Add(i0 + 3);
    }

    public void AddBox(Vector3 min, Vector3 max, float texelsPerMeter = 0.5f)
    {
        var p000 = new Vector3(min.X, min.Y, min.Z);
        var p001 = new Vector3(min.X, min.Y, max.Z);
        var p010 = new Vector3(min.X, max.Y, min.Z);
        var p011 = new Vector3(min.X, max.Y, max.Z);
        var p100 = new Vector3(max.X, min.Y, min.Z);
        var p101 = new Vector3(max.X, min.Y, max.Z);
        var p110 = new Vector3(max.X, max.Y, min.Z);
        var p111 = new Vector3(max.X, max.Y, max.Z);
        // Faces in order: +Z, −Z, +X, −X, +Y, −Y, each with corners ordered so its normal points
        // outward.
        AddQuad(p011, p111, p101, p001, texelsPerMeter);
        AddQuad(p110, p010, p000, p100, texelsPerMeter);
        AddQuad(p111, p110, p100, p101, texelsPerMeter);
        AddQuad(p010, p011, p001, p000, texelsPerMeter);
        AddQuad(p010, p110, p111, p011, texelsPerMeter);
        AddQuad(p001, p101, p100, p000, texelsPerMeter);
    }

    public Mesh Build(GraphicsDevice gd)
    {
        // 32-bit indices mean a mesh isn't limited to the vertices a 16-bit index can address.
        var mesh = new Mesh
        {
            Vertices = new VertexBuffer(gd, VertexPositionNormalTexture.VertexDeclaration, _verts.Count, BufferUsage.WriteOnly),
            Indices = new IndexBuffer(gd, IndexElementSize.ThirtyTwoBits, _indices.Count, BufferUsage.WriteOnly),
            PrimitiveCount = _indices.Count / 3,
        };
        mesh.Vertices.SetData(_verts.ToArray());
        mesh.Indices.SetData(_indices.ToArray());
        return mesh;
    }
}
