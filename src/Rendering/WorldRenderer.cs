/*
 * Draws textured meshes through one shader effect. The constructor sets the fixed lighting, fog
 * and snap values once. BeginFrame then loads the camera matrices and up to eight point lights and
 * sets the render states. DrawMesh only sets per-object values and issues the draw, so BeginFrame
 * must run first each frame.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpellCaster.Core;

namespace SpellCaster.Rendering;

/// <summary>A fixed positional point light.</summary>
public struct PointLight
{
    public Vector3 Position;
    public Vector3 Color;
    public float Radius;

    public PointLight(Vector3 pos, Vector3 color, float radius)
    { Position = pos; Color = color; Radius = radius; }
}

/// <summary>
/// Draws the 3D world: a single directional sun plus at most MaxLights fixed point lights, with distance
/// fog. Ambient, sun and fog settings are set once when the renderer is created.
/// </summary>
public class WorldRenderer
{
    public const int MaxLights = 8;
    private readonly GraphicsDevice _gd;
    private readonly Effect _effect;
    /// <summary>
    /// These parameter handles are looked up by name only once, in the constructor, and every later
    /// frame and draw reuses them.
    /// </summary>
    private readonly EffectParameter _pWorld, _pView, _pProj, _pCamPos, _pTint, _pEmissive, _pTexture;
    /// <summary>
    /// The three arrays are reused every frame and always sent to the shader at the full MaxLights
    /// length.
    /// </summary>
    private readonly Vector3[] _lightPos = new Vector3[MaxLights];
    private readonly Vector3[] _lightColor = new Vector3[MaxLights];
    private readonly float[] _lightRadius = new float[MaxLights];

    public WorldRenderer(GraphicsDevice gd, Effect worldEffect, Vector2 snapResolution)
    {
        _gd = gd;
        _effect = worldEffect;
        _pWorld = _effect.Parameters["World"];
        _pView = _effect.Parameters["View"];
        _pProj = _effect.Parameters["Projection"];
        _pCamPos = _effect.Parameters["CameraPos"];
        _pTint = _effect.Parameters["Tint"];
        _pEmissive = _effect.Parameters["Emissive"];
        _pTexture = _effect.Parameters["DiffuseTexture"];

        // These values are written only here, so they hold for the renderer's whole life.
        _effect.Parameters["SnapResolution"].SetValue(snapResolution);
        _effect.Parameters["AmbientColor"].SetValue(new Vector3(0.34f, 0.36f, 0.32f));
        _effect.Parameters["SunDirection"].SetValue(Vector3.Normalize(new Vector3(-0.45f, -0.8f, 0.35f)));
        _effect.Parameters["SunColor"].SetValue(new Vector3(1.0f, 0.88f, 0.62f));
        _effect.Parameters["FogColor"].SetValue(new Vector3(0.32f, 0.30f, 0.22f));
        _effect.Parameters["FogStart"].SetValue(14f);
        _effect.Parameters["FogEnd"].SetValue(48f);
    }

    /// <summary>Call once per frame before any DrawMesh calls.</summary>
    public void BeginFrame(FpsCamera cam, IReadOnlyList<PointLight> lights)
    {
        _pView.SetValue(cam.View);
        _pProj.SetValue(cam.Projection);
        _pCamPos.SetValue(cam.Position);
        // Only the first MaxLights lights are used. For example, with ten lights the last two are
        // dropped, and with three lights slots 3 to 7 are cleared.
        for (int i = 0; i < MaxLights; i++)
        {
            if (i < lights.Count)
            {
                _lightPos[i] = lights[i].Position;
                _lightColor[i] = lights[i].Color;
                // The radius is floored at 0.01, so a zero or negative radius never reaches the
                // shader.
                _lightRadius[i] = Math.Max(lights[i].Radius, 0.01f);
            }
            else
            {
                // Unused slots are overwritten rather than skipped, because the reused arrays
                // would otherwise keep lights from an earlier frame.
                _lightPos[i] = Vector3.Zero;
                _lightColor[i] = Vector3.Zero;
                _lightRadius[i] = 1f;
            }
        }
        _effect.Parameters["LightPos"].SetValue(_lightPos);
        _effect.Parameters["LightColor"].SetValue(_lightColor);
        _effect.Parameters["LightRadius"].SetValue(_lightRadius);

        // DrawMesh sets no render state, so these settings apply to every mesh drawn after this
        // point.
        _gd.BlendState = BlendState.Opaque;
        _gd.DepthStencilState = DepthStencilState.Default;
        _gd.RasterizerState = RasterizerState.CullCounterClockwise;
        _gd.SamplerStates[0] = SamplerState.PointWrap;
    }

    public void DrawMesh(Mesh mesh, Matrix world, Texture2D texture, float emissive = 0f, Vector3? tint = null)
    {
        _pWorld.SetValue(world);
        _pTexture.SetValue(texture);
        _pEmissive.SetValue(emissive);
        // A null tint becomes white, which leaves the texture color unchanged.
        _pTint.SetValue(tint ?? Vector3.One);

        _gd.SetVertexBuffer(mesh.Vertices);
        _gd.Indices = mesh.Indices;
        foreach (var pass in _effect.CurrentTechnique.Passes)
        {
            pass.Apply();
            // The whole index buffer is drawn from offset zero, once per pass.
            _gd.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, mesh.PrimitiveCount);
        }
    }
}
