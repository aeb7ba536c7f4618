/*
 * Runs the game loop as a four-state machine of splash, main menu, playing and paused: Update
 * sends each frame to one handler for the current state, and Draw renders into a low-resolution
 * target that is then presented. LoadContent builds every subsystem and wires events so that
 * casts, damage, respawns and cleared waves reach audio, the camera and the save file. Each run
 * starts peaceful, and enemies turn hostile only when combat is armed and the player crosses the
 * hall threshold. When SPELLCASTER_SHOT is set, a timed sequence drives the states by itself,
 * queues frame captures that Draw writes after presenting, and then exits.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using SpellCaster.Combat;
using SpellCaster.Core;
using SpellCaster.Rendering;
using SpellCaster.UI;
using SpellCaster.World;

namespace SpellCaster;

public class SpellGame : Game
{
    /// <summary>
    /// Only Playing can lead to Paused, and Paused returns either to Playing or to MainMenu.
    /// </summary>
    private enum GameState { Splash, MainMenu, Playing, Paused }

    private readonly GraphicsDeviceManager _graphics;
    /// <summary>
    /// These null! fields are all assigned in LoadContent, so the constructor must not touch them.
    /// </summary>
    private SpriteBatch _spriteBatch = null!;

    private InputManager _input = null!;
    private FpsCamera _camera = null!;
    /// <summary>
    /// The menu backdrop has its own camera, so its idle orbit never changes the player's view.
    /// </summary>
    private FpsCamera _menuCamera = null!;
    private Player _player = null!;
    private Level _level = null!;
    private AudioSystem _audio = null!;
    private PixelRenderer _pixel = null!;
    private WorldRenderer _world = null!;
    private BillboardRenderer _billboards = null!;
    private Texture2D _glowTex = null!;

    private ParticleSystem _particles = null!;
    private LightManager _lights = null!;
    private EnemySystem _enemies = null!;
    private ProjectileSystem _projectiles = null!;
    private SpellSystem _spells = null!;

    private Hands _hands = null!;
    private Hud _hud = null!;
    private PauseMenu _pauseMenu = null!;
    private MainMenu _mainMenu = null!;
    private SplashScreen _splash = null!;

    private GameState _state = GameState.Splash;
    /// <summary>
    /// Counts seconds spent in the menu and drives the orbit angle; it is never reset, so the orbit
    /// carries on from where it stopped on later visits.
    /// </summary>
    private float _menuTime;

    private readonly SaveData _save;
    /// <summary>
    /// Becomes true after any save, so Continue can appear without checking the disk again.
    /// </summary>
    private bool _hasSave;

    /// <summary>
    /// While false, the threshold check in UpdatePlaying never clears Peaceful, so enemies stay
    /// passive.
    /// </summary>
    private bool _combatArmed = true;

    // Optional screenshot orchestration (SPELLCASTER_SHOT=<dir>) - driven entirely in-engine.
    private readonly string? _shotDir = Environment.GetEnvironmentVariable("SPELLCASTER_SHOT");
    /// <summary>
    /// Seconds since startup, counted only in shot mode; _shotPhase is the current step of the
    /// sequence, and _pendingShot is a file name that the next Draw writes and then clears.
    /// </summary>
    private float _shotTime;
    private int _shotPhase;
    private string? _pendingShot;

    public SpellGame()
    {
        // The save is loaded before the graphics setup because its fullscreen flag decides the
        // back buffer size.
        _save = SaveSystem.Load();
        _hasSave = SaveSystem.Exists;

        // Shot mode always runs windowed at 960x540, whatever the saved preference is.
        bool fullscreen = _save.Fullscreen && _shotDir == null;
        _graphics = new GraphicsDeviceManager(this)
        {
            PreferredBackBufferWidth = fullscreen ? GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width : 960,
            PreferredBackBufferHeight = fullscreen ? GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height : 540,
            IsFullScreen = fullscreen,
            HardwareModeSwitch = false
        };
        Content.RootDirectory = "Content";
        IsMouseVisible = false;
        Window.AllowUserResizing = true;
        Window.Title = "SpellCaster - Verdant Hall";
    }

    protected override void LoadContent()
    {
        _spriteBatch = new SpriteBatch(GraphicsDevice);

        var worldFx = Content.Load<Effect>("Shaders/World");
        var postFx = Content.Load<Effect>("Shaders/Post");
        var hudFont = Content.Load<SpriteFont>("Fonts/Hud");

        _pixel = new PixelRenderer(GraphicsDevice, postFx);
        _world = new WorldRenderer(GraphicsDevice, worldFx, new Vector2(PixelRenderer.Width, PixelRenderer.Height) * 0.5f);
        _billboards = new BillboardRenderer(GraphicsDevice);
        // This 32-pixel generated glow is the texture passed to the single billboard batch in
        // Draw.
        _glowTex = ProceduralTextures.Glow(GraphicsDevice, 32);

        _audio = new AudioSystem();
        _input = new InputManager(this);
        _camera = new FpsCamera();
        _menuCamera = new FpsCamera { Pitch = -0.06f };
        // The construction order is required because each system takes earlier ones: Level comes
        // before Player and EnemySystem, EnemySystem before ProjectileSystem, and ProjectileSystem
        // before SpellSystem.
        _level = new Level(GraphicsDevice);
        _player = new Player(_level);
        _particles = new ParticleSystem();
        _lights = new LightManager();
        _enemies = new EnemySystem(GraphicsDevice, _level, _particles, _lights, _audio);
        _projectiles = new ProjectileSystem(_level, _enemies, _particles, _lights, _audio);
        _spells = new SpellSystem(_projectiles, _enemies, _particles, _lights);
        _hands = new Hands(GraphicsDevice, _spells);
        _hud = new Hud(GraphicsDevice, hudFont, _spells);
        _pauseMenu = new PauseMenu(GraphicsDevice, hudFont);
        _mainMenu = new MainMenu(GraphicsDevice, hudFont);
        _splash = new SplashScreen(GraphicsDevice, hudFont, _audio);

        _spells.OnCast += (spell, _) => _audio.PlayCast(spell.Type);
        _player.OnDamaged += () => _audio.PlayPlayerHurt();
        // A respawn makes enemies peaceful and clears projectiles; combat comes back only through
        // the threshold check in UpdatePlaying.
        _player.OnRespawn += () =>
        {
            _enemies.Peaceful = true;
            _projectiles.Clear();
            _camera.Yaw = 0f;
            _camera.Pitch = 0f;
        };
        // The next wave number is saved at once and becomes the start wave, so a later Continue
        // resumes from it.
        _enemies.OnWaveCleared += next =>
        {
            _save.Wave = next;
            _enemies.StartWave = next;
            SaveSystem.Save(_save);
            _hasSave = true;
        };

        // The mouse stays free during the splash and menus and is captured only while Playing.
        _input.CaptureMouse = false;
        _audio.StartAmbience();
    }

    /// <summary>
    /// A fresh start writes wave 1 to the save first; otherwise the saved wave is kept, so a
    /// Continue with Wave = 3 sets StartWave to 3. Either way the run begins peaceful with
    /// projectiles cleared.
    /// </summary>
    private void StartRun(bool freshStart)
    {
        if (freshStart)
        {
            _save.Wave = 1;
            SaveSystem.Save(_save);
            _hasSave = true;
        }
        _enemies.StartWave = _save.Wave;
        _enemies.Peaceful = true;
        _combatArmed = true;
        _projectiles.Clear();
        _player.ResetForNewRun();
        _camera.Yaw = 0f;
        _camera.Pitch = 0f;
        _state = GameState.Playing;
        _input.CaptureMouse = true;
    }

    /// <summary>
    /// Saves current progress before returning to the menu, so Continue reflects the wave reached.
    /// </summary>
    private void QuitToMenu()
    {
        SaveSystem.Save(_save);
        _enemies.Peaceful = true;
        _projectiles.Clear();
        _state = GameState.MainMenu;
        _mainMenu.Open();
        _input.CaptureMouse = false;
    }

    protected override void Update(GameTime gameTime)
    {
        float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
        // Input is updated before the state switch, so every handler sees this frame's presses.
        _input.Update(dt);

        switch (_state)
        {
            case GameState.Splash:
                _splash.Update(dt, _input);
                if (_splash.Done)
                {
                    _state = GameState.MainMenu;
                    _mainMenu.Open();
                }
                break;

            case GameState.MainMenu:
                UpdateMainMenu(dt);
                break;

            case GameState.Paused:
                UpdatePaused();
                break;

            case GameState.Playing:
                UpdatePlaying(dt);
                break;
        }

        // The shot sequence runs after the state handler on every frame, whatever the state, and
        // drives states by calling their methods.
        if (_shotDir != null)
            UpdateShotMode(dt);

        base.Update(gameTime);
    }

    private void UpdateMainMenu(float dt)
    {
        _menuTime += dt;
        // Idle slow orbit so the attract mode never sits static.
        _menuCamera.Yaw = MathF.PI + 0.9f + _menuTime * 0.05f;
        float aspect = PixelRenderer.Width / (float)PixelRenderer.Height;
        // The menu camera stays at the fixed point (0, 0, 17) and only rotates.
        _menuCamera.Update(new Vector3(0f, 0f, 17f), dt, aspect);

        // Continue is offered only when progress has passed wave 1, because continuing at wave 1
        // would be the same as a new game.
        bool hasContinue = _hasSave && _save.Wave > 1;
        switch (_mainMenu.Update(_input, _audio, hasContinue))
        {
            case MainMenu.Result.NewGame:
                StartRun(freshStart: true);
                break;
            case MainMenu.Result.Continue:
                StartRun(freshStart: false);
                break;
            case MainMenu.Result.Quit:
                // Saves before Exit so settings and progress are kept.
                SaveSystem.Save(_save);
                Exit();
                break;
        }
    }

    private void UpdatePaused()
    {
        switch (_pauseMenu.Update(_input, _audio))
        {
            case PauseMenu.Result.Resume:
                _state = GameState.Playing;
                _input.CaptureMouse = true;
                break;
            case PauseMenu.Result.ToggleMode:
                // Turning combat off makes enemies peaceful at once; turning it on leaves them
                // peaceful until the player crosses the threshold again. Projectiles are cleared
                // in both cases.
                _combatArmed = !_combatArmed;
                if (!_combatArmed)
                    _enemies.Peaceful = true;
                _projectiles.Clear();
                break;
            case PauseMenu.Result.ToggleFullscreen:
                ToggleFullscreen();
                break;
            case PauseMenu.Result.Quit:
                QuitToMenu();
                break;
        }
    }

    private void UpdatePlaying(float dt)
    {
        // Checked first and followed by a return, so no simulation runs on the frame the game
        // pauses.
        if (_input.PausePressed)
        {
            _state = GameState.Paused;
            _input.CaptureMouse = false;
            _pauseMenu.Open();
            _audio.PlaySelect();
            return;
        }

        // Look input is ignored while the player is dead.
        if (_player.Alive)
            _camera.ApplyLook(_input.LookDelta);

        // The player moves before the camera update, so the camera follows this frame's position.
        _player.Update(dt, _input, _camera);

        float aspect = PixelRenderer.Width / (float)PixelRenderer.Height;
        _camera.Update(_player.Position, dt, aspect);

        // Re-entering the hall arms combat once the player steps past the threshold.
        bool pastThreshold = _player.Position.Z < Level.HalfD;
        // This is the only place in the game that clears Peaceful, and only when all four
        // conditions hold.
        if (_combatArmed && _enemies.Peaceful && pastThreshold && _player.Alive)
            _enemies.Peaceful = false;

        _spells.Update(dt, _input, _camera, _player);
        _enemies.Update(dt, _player);
        _projectiles.Update(dt);
        _particles.Update(dt);
        _lights.Update(dt);
        _hands.Update(dt, _input.MoveAxis.Length());

        // A live player with DamageFlash 0.5 gets 0.4; a dead player with no flash gets a constant
        // 0.35.
        _pixel.DamageFlash = _player.DamageFlash * 0.8f + (_player.Alive ? 0f : 0.35f);
    }

    private void ToggleFullscreen()
    {
        // Leaving fullscreen always goes to 1280x720, not the 960x540 startup size.
        if (_graphics.IsFullScreen)
        {
            _graphics.IsFullScreen = false;
            _graphics.PreferredBackBufferWidth = 1280;
            _graphics.PreferredBackBufferHeight = 720;
        }
        else
        {
            _graphics.IsFullScreen = true;
            _graphics.PreferredBackBufferWidth = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
            _graphics.PreferredBackBufferHeight = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;
        }
        _graphics.ApplyChanges();
        // The flag is read back after ApplyChanges and saved, so the next launch starts in the
        // same mode.
        _save.Fullscreen = _graphics.IsFullScreen;
        SaveSystem.Save(_save);
    }

    // --- Screenshot orchestration ------------------------------------

    private void UpdateShotMode(float dt)
    {
        // Each case fires once, when _shotTime passes its threshold, and then moves to the next
        // phase. Every queued capture is followed by at least 0.2 s before the next step, so a
        // Draw writes it first. For example, the studio splash is queued at 1.0 s and skipped at
        // 1.2 s.
        _shotTime += dt;
        switch (_shotPhase)
        {
            case 0 when _shotTime > 1.0f:
                _pendingShot = "splash_studio.png";
                _shotPhase = 1;
                break;
            case 1 when _shotTime > 1.2f:
                _splash.Skip();
                _shotPhase = 2;
                break;
            case 2 when _shotTime > 2.4f:
                _pendingShot = "splash_title.png";
                _shotPhase = 3;
                break;
            case 3 when _shotTime > 2.6f:
                _splash.Skip();
                _shotPhase = 4;
                break;
            case 4 when _shotTime > 3.4f:
                _pendingShot = "menu.png";
                _shotPhase = 5;
                break;
            case 5 when _shotTime > 3.6f:
                // A fresh start also overwrites the saved wave with 1.
                StartRun(freshStart: true);            // menu -> wave 1 transition
                _shotPhase = 6;
                break;
            case 6 when _shotTime > 4.2f:
                _camera.Yaw = MathF.PI;
                // A zero-dt camera update applies the new yaw before Cast reads the camera.
                _camera.Update(_player.Position, 0f, PixelRenderer.Width / (float)PixelRenderer.Height);
                _spells.Cast(4, _camera, _player);
                _shotPhase = 7;
                break;
            case 7 when _shotTime > 4.7f:
                _pendingShot = "garden.png";
                _shotPhase = 8;
                break;
            case 8 when _shotTime > 4.9f:
                // The player is placed directly and the view reset, with no walking, before the
                // next cast.
                _player.Position = new Vector3(0f, 0f, 6.5f);
                _camera.Yaw = 0f;
                _camera.Pitch = 0f;
                _shotPhase = 9;
                break;
            case 9 when _shotTime > 5.2f:
                _spells.Cast(0, _camera, _player);
                _shotPhase = 10;
                break;
            case 10 when _shotTime > 5.45f:
                _pendingShot = "hall.png";
                _shotPhase = 11;
                break;
            case 11 when _shotTime > 5.65f:
                // Phase 11 never advances, so Exit is called on each frame until the loop stops.
                Exit();
                break;
        }
    }

    protected override void Draw(GameTime gameTime)
    {
        // Everything up to EndAndPresent is drawn into the low-resolution target.
        _pixel.BeginLowRes();

        // The splash draws no world, lights or HUD.
        if (_state == GameState.Splash)
        {
            _splash.Draw(_spriteBatch);
            _pixel.EndAndPresent();
            // The capture is taken after presenting, so the saved frame contains every layer.
            SavePendingShot();
            base.Draw(gameTime);
            return;
        }

        // Paused keeps the player camera, so the frozen game view stays behind the pause menu.
        var cam = _state == GameState.MainMenu ? _menuCamera : _camera;
        // Lights are gathered relative to the active camera's position.
        var lights = _lights.Collect(cam.Position);
        _world.BeginFrame(cam, lights);
        _level.Draw(_world);
        _enemies.Draw(_world);

        // Billboards are drawn after the world pass, so light shafts, glows, projectiles and
        // particles sit over level and enemy geometry.
        _billboards.Begin(cam);
        _level.DrawLightShafts(_billboards);
        _enemies.DrawGlows(_billboards);
        _projectiles.Draw(_billboards);
        _particles.Draw(_billboards);
        _billboards.End(_glowTex);

        if (_state == GameState.MainMenu)
        {
            // Uses the same Continue condition as UpdateMainMenu, so the drawn menu matches what
            // it accepts.
            _mainMenu.Draw(_spriteBatch, _hasSave && _save.Wave > 1, _save.Wave);
        }
        else
        {
            _hands.Draw(_spriteBatch);
            _hud.Draw(_spriteBatch, _player, _enemies, _combatArmed);
            if (_state == GameState.Paused)
                _pauseMenu.Draw(_spriteBatch, _combatArmed, _graphics.IsFullScreen);
        }

        _pixel.EndAndPresent();
        SavePendingShot();
        base.Draw(gameTime);
    }

    private void SavePendingShot()
    {
        if (_pendingShot != null && _shotDir != null)
        {
            _pixel.SaveFrame(System.IO.Path.Combine(_shotDir, _pendingShot));
            _pendingShot = null;
        }
    }
}
