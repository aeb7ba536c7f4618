/*
 * Builds the first-person view and projection from yaw, pitch and the player's feet position,
 * adding a walk bob scaled by BobAmount. ApplyLook only changes the angles, and Update turns them
 * into Forward, Right, FlatForward and the matrices. Those stay at their last values until Update
 * runs.
 */
using System;
using Microsoft.Xna.Framework;

namespace SpellCaster.Core;

/// <summary>First-person camera. +yaw rotates right; pitch is clamped to avoid flipping.</summary>
public class FpsCamera
{
    public Vector3 Position;
    public float Yaw;
    public float Pitch;
    public float EyeHeight = 1.62f;
    public float BobAmount;
    private float _bobPhase;

    public Matrix View { get; private set; }
    public Matrix Projection { get; private set; }
    public Vector3 Forward { get; private set; }
    public Vector3 FlatForward { get; private set; } // horizontal projection for movement
    public Vector3 Right { get; private set; }

    /// <summary>Apply a look delta in radians/pixels: dx turns right, dy looks up/down.</summary>
    public void ApplyLook(Vector2 lookDelta)
    {
        Yaw -= lookDelta.X;
        // The ±1.45 rad limit keeps Forward away from straight up or down, where a look-at with
        // Vector3.Up degenerates.
        Pitch = MathHelper.Clamp(Pitch - lookDelta.Y, -1.45f, 1.45f);
    }

    public void Update(Vector3 feetPosition, float dt, float aspect)
    {
        // The phase keeps advancing slowly when standing still, while bob amplitude scales with
        // BobAmount.
        _bobPhase += dt * 9.5f * (0.3f + BobAmount);
        var bob = MathF.Sin(_bobPhase) * 0.035f * BobAmount;
        var bobSide = MathF.Cos(_bobPhase * 0.5f) * 0.02f * BobAmount;

        var rot = Matrix.CreateRotationX(Pitch) * Matrix.CreateRotationY(Yaw);
        Forward = Vector3.TransformNormal(-Vector3.UnitZ, rot);
        Right = Vector3.TransformNormal(Vector3.UnitX, rot);
        var flat = new Vector3(Forward.X, 0, Forward.Z);
        // Falls back to -Z when Forward is almost vertical.
        FlatForward = flat.LengthSquared() > 1e-4f ? Vector3.Normalize(flat) : -Vector3.UnitZ;

        Position = feetPosition + new Vector3(0, EyeHeight + bob, 0) + Right * bobSide;
        View = Matrix.CreateLookAt(Position, Position + Forward, Vector3.Up);
        Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(72), aspect, 0.05f, 120f);
    }
}
