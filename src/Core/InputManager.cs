/*
 * Polls the keyboard, the mouse and the first gamepad once per Update. These become per-frame
 * values: a movement axis, a look delta, held cast buttons and edge-triggered presses for casts
 * and menus. Previous states are kept so KeyPressed and ButtonPressed report only the frame a key
 * or button goes down. Mouse look reads the cursor's offset from the window centre and then moves
 * the cursor back, so it works only while the window is active and CaptureMouse is set.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace SpellCaster.Core;

/// <summary>
/// Unified keyboard+mouse and gamepad input, exposed as a per-frame snapshot.
/// Mouse look uses delta-from-center recentering; gamepad sticks work too.
/// </summary>
public class InputManager
{
    private readonly Game _game;
    private KeyboardState _kb, _kbPrev;
    private MouseState _ms, _msPrev;
    private GamePadState _gp, _gpPrev;

    public Vector2 MoveAxis { get; private set; }      // x=strafe right, y=forward (-1..1)
    public Vector2 LookDelta { get; private set; }     // mouse/stick delta in radians-ish units
    public bool Sprint { get; private set; }
    public bool Cast1Held { get; private set; }        // left mouse / right trigger (hold = pour)
    public bool Cast2Held { get; private set; }        // right mouse / left trigger
    public bool Cast3Pressed { get; private set; }
    public bool Cast4Pressed { get; private set; }
    public bool Cast5Pressed { get; private set; }
    public bool PausePressed { get; private set; }
    public bool MenuUpPressed { get; private set; }
    public bool MenuDownPressed { get; private set; }
    public bool MenuSelectPressed { get; private set; }
    public bool AnyActivatePressed { get; private set; } // any key/button/click for "press any key" screens

    public float MouseSensitivity = 0.0022f;
    public float GamepadSensitivity = 2.6f;
    public bool CaptureMouse = true;

    public InputManager(Game game)
    {
        _game = game;
    }

    private bool _firstFrame = true;

    public void Update(float dt)
    {
        // Shifting current to previous before polling is what makes the press checks
        // edge-triggered.
        _kbPrev = _kb; _gpPrev = _gp; _msPrev = _ms;
        _kb = Keyboard.GetState();
        _ms = Mouse.GetState();
        _gp = GamePad.GetState(PlayerIndex.One);

        // Movement
        var move = Vector2.Zero;
        if (_kb.IsKeyDown(Keys.W)) move.Y += 1;
        if (_kb.IsKeyDown(Keys.S)) move.Y -= 1;
        if (_kb.IsKeyDown(Keys.D)) move.X += 1;
        if (_kb.IsKeyDown(Keys.A)) move.X -= 1;
        // Diagonals are normalised: W+D gives about (0.707, 0.707) rather than (1, 1).
        if (move.LengthSquared() > 1f) move.Normalize();
        var stick = _gp.ThumbSticks.Left;
        // A stick past a 0.2 deadzone replaces the keyboard value entirely, keeping its analogue
        // magnitude.
        if (stick.LengthSquared() > 0.04f) move = new Vector2(stick.X, stick.Y);
        MoveAxis = move;
        Sprint = _kb.IsKeyDown(Keys.LeftShift) || _gp.IsButtonDown(Buttons.LeftStick);

        // Look: mouse delta (recentered) + right stick
        var look = Vector2.Zero;
        var capture = _game.IsActive && CaptureMouse;
        var bounds = _game.Window.ClientBounds;
        int cx = bounds.Width / 2, cy = bounds.Height / 2;
        if (capture && !_firstFrame)
        {
            // 100 pixels right of centre gives 0.22 radians; screen Y grows downward, which
            // ApplyLook turns into looking down.
            look.X = (_ms.X - cx) * MouseSensitivity;
            look.Y = (_ms.Y - cy) * MouseSensitivity;
        }
        if (capture) Mouse.SetPosition(cx, cy);
        // After any uncaptured frame, the next captured frame only recentres the cursor and reads
        // no delta, since the cursor was not yet at the centre.
        _firstFrame = !capture;

        var rstick = _gp.ThumbSticks.Right;
        if (rstick.LengthSquared() > 0.04f)
        {
            // Scaled by dt, so full deflection turns 2.6 radians per second.
            look.X += rstick.X * GamepadSensitivity * dt;
            // Stick up is positive Y, so it is negated to match the mouse's downward screen Y.
            look.Y += -rstick.Y * GamepadSensitivity * dt;
        }
        LookDelta = look;

        // Casting (only while mouse captured / pad in hand)
        bool casting = _game.IsActive && CaptureMouse;
        // Mouse buttons cast only while active and captured, but triggers past 0.4 cast
        // regardless.
        Cast1Held = (casting && _ms.LeftButton == ButtonState.Pressed) || _gp.Triggers.Right > 0.4f;
        Cast2Held = (casting && _ms.RightButton == ButtonState.Pressed) || _gp.Triggers.Left > 0.4f;
        Cast3Pressed = KeyPressed(Keys.Q) || ButtonPressed(Buttons.RightShoulder);
        Cast4Pressed = KeyPressed(Keys.E) || ButtonPressed(Buttons.Y);
        Cast5Pressed = KeyPressed(Keys.R) || ButtonPressed(Buttons.X);

        // Menu / pause
        PausePressed = KeyPressed(Keys.Escape) || ButtonPressed(Buttons.Start) || ButtonPressed(Buttons.Back);
        MenuUpPressed = KeyPressed(Keys.W) || KeyPressed(Keys.Up) || ButtonPressed(Buttons.DPadUp);
        MenuDownPressed = KeyPressed(Keys.S) || KeyPressed(Keys.Down) || ButtonPressed(Buttons.DPadDown);
        // W and S also move through menus, and a fresh mouse click selects only when the mouse is
        // not captured.
        MenuSelectPressed = KeyPressed(Keys.Enter) || KeyPressed(Keys.Space) || ButtonPressed(Buttons.A)
                            || (_game.IsActive && _ms.LeftButton == ButtonState.Pressed
                                && _msPrev.LeftButton == ButtonState.Released && !CaptureMouse);

        // "press any key / click to start" screens (don't require capture)
        bool windowClickNoCapture = _game.IsActive && _ms.LeftButton == ButtonState.Pressed
                                    && _msPrev.LeftButton == ButtonState.Released;
        // A fresh left click in the active window counts here whether or not the mouse is
        // captured.
        AnyActivatePressed = MenuSelectPressed || PausePressed || windowClickNoCapture
                             || Cast3Pressed || Cast4Pressed || Cast5Pressed;
    }

    private bool KeyPressed(Keys k) => _kb.IsKeyDown(k) && _kbPrev.IsKeyUp(k);
    private bool ButtonPressed(Buttons b) => _gp.IsButtonDown(b) && _gpPrev.IsButtonUp(b);
}
