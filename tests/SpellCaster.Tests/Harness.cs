using System.Diagnostics;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

// Each test runs a real SpellGame window (under Xvfb); two at once crash the test host.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SpellCaster.Tests;

/// <summary>
/// Starts the real game with its save folder in a fresh temporary directory, and reads the parts
/// SpellGame created and joined.
/// </summary>
internal static class Harness
{
    /// <summary>Points the save folder at a new directory, optionally holding a save.json.</summary>
    public static string NewSaveHome(string? saveJson = "{\"Wave\":1,\"Fullscreen\":false}")
    {
        var home = Directory.CreateTempSubdirectory("spellcaster-").FullName;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
        if (saveJson != null)
        {
            var dir = Directory.CreateDirectory(Path.Combine(home, "Veldetor", "SpellCaster")).FullName;
            File.WriteAllText(Path.Combine(dir, "save.json"), saveJson);
        }
        return home;
    }

    /// <summary>A game that has loaded its content and run one frame (it sits on the splash).</summary>
    public static SpellGame Start()
    {
        NewSaveHome();
        var game = new SpellGame();
        game.RunOneFrame();
        return game;
    }

    /// <summary>Starts a run the way the main menu's New Game does.</summary>
    public static SpellGame StartPlaying()
    {
        var game = Start();
        Call(game, "StartRun", true);
        return game;
    }

    /// <summary>
    /// Runs the game's own loop until it exits. MonoGame queues a disposed game's GL context and
    /// deletes it in the next run loop, when its window is long gone (a crash); a test process
    /// runs many games, so that stale queue is dropped first.
    /// </summary>
    public static void Run(SpellGame game)
    {
        var queue = typeof(GraphicsDevice).GetField("_disposeContexts", BindingFlags.NonPublic | BindingFlags.Static)!;
        ((List<IntPtr>)queue.GetValue(null)!).Clear();
        game.Run();
    }

    public static T Get<T>(SpellGame game, string field) =>
        (T)typeof(SpellGame).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(game)!;

    public static string State(SpellGame game) => Get<object>(game, "_state").ToString()!;

    public static void Call(SpellGame game, string method, params object[] args) =>
        typeof(SpellGame).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(game, args);

    /// <summary>Runs one xdotool command against the X display the game is on.</summary>
    public static void Xdotool(string args)
    {
        using var p = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false })!;
        p.WaitForExit();
    }
}

/// <summary>
/// Plays timed steps inside the running game's loop, the way a player presses keys, then exits
/// the game. A failed assertion in a step ends Run with that failure.
/// </summary>
internal sealed class Script : GameComponent
{
    private readonly Queue<(float Wait, Action Act)> _steps = new();
    // Real time, one step a frame: a slow frame's catch-up updates never press and release in one go.
    private readonly Stopwatch _clock = Stopwatch.StartNew();

    public Script(Game game) : base(game)
    {
        game.Components.Add(this);
        // Give the window the keyboard focus, so SDL takes the injected keys and the game is active.
        Then(0.3f, () => Harness.Xdotool("search --name \"^SpellCaster - Verdant Hall$\" windowfocus"));
    }

    public Script Then(float wait, Action act)
    {
        _steps.Enqueue((wait, act));
        return this;
    }

    /// <summary>Holds a key for about 0.12 s, long enough for the game's once-a-frame poll.</summary>
    public Script Press(string key, float wait = 0.2f) =>
        Then(wait, () => Harness.Xdotool($"keydown {key}")).Then(0.12f, () => Harness.Xdotool($"keyup {key}"));

    public override void Update(GameTime gameTime)
    {
        if (_steps.Count > 0 && _clock.Elapsed.TotalSeconds >= _steps.Peek().Wait)
        {
            _clock.Restart();
            _steps.Dequeue().Act();
        }
        if (_steps.Count == 0) Game.Exit();
    }
}
