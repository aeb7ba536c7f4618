/*
 * Drives SpellGame through its real loop. Each test seeds a save with Harness.NewSaveHome and
 * queues key presses on a Script. From inside the steps it asserts on private state (_state,
 * _combatArmed, _input, _player, _enemies) or on SaveSystem. Each wait gives the game at least a
 * frame to react to a press before the next assertion runs, and Harness.Run returns once the
 * script has played its last step.
 */
using SpellCaster.Combat;
using SpellCaster.Core;
using SpellCaster.World;
using Xunit;

namespace SpellCaster.Tests;

/// <summary>The title, main menu and pause menu, driven with key presses as a player drives them.</summary>
public class MenuTests
{
    [Fact]
    public void FromTheTitleThroughTheMenuIntoANewGame_ThenWalkTowardTheHall()
    {
        // A saved wave of 4 adds Continue, but New Game is still the first row. The later check
        // that the save holds wave 1 shows that New Game overwrote it.
        Harness.NewSaveHome("{\"Wave\":4,\"Fullscreen\":false}");
        using var game = new SpellGame();
        new Script(game)
            // The studio card moves on by itself; the title waits for a key.
            .Then(3.4f, () => Assert.Equal("Splash", Harness.State(game)))
            .Press("Return")
            .Then(0.2f, () => Assert.Equal("MainMenu", Harness.State(game)))
            .Press("Return")
            .Then(0.2f, () =>
            {
                Assert.Equal("Playing", Harness.State(game));
                Assert.Equal(1, SaveSystem.Load().Wave);
                // CaptureMouse turning on shows that play has taken the mouse.
                Assert.True(Harness.Get<InputManager>(game, "_input").CaptureMouse);
            })
            .Then(0f, () => Harness.Xdotool("keydown w"))
            .Then(0.6f, () => Harness.Xdotool("keyup w"))
            .Then(0.1f, () => Assert.True(Harness.Get<Player>(game, "_player").Position.Z < Level.HalfD + 4f));
        Harness.Run(game);
    }

    [Fact]
    public void PauseMenu_SwitchesModeAndFullscreen_ResumesAndQuitsToTheMenu()
    {
        Harness.NewSaveHome();
        using var game = new SpellGame();
        // These three Returns take the game from the splash into a new run. With the default save
        // at wave 1 the menu has no Continue, so its first row is New Game.
        new Script(game)
            .Press("Return").Press("Return").Press("Return")
            .Press("Escape")
            .Then(0.2f, () => Assert.Equal("Paused", Harness.State(game)))
            .Press("Down").Press("Return")
            .Then(0.2f, () =>
            {
                Assert.False(Harness.Get<bool>(game, "_combatArmed"));
                Assert.Equal("Paused", Harness.State(game));
            })
            .Press("Down").Press("Return")
            .Then(0.3f, () => Assert.True(SaveSystem.Load().Fullscreen))
            .Press("Escape")
            .Then(0.2f, () => Assert.Equal("Playing", Harness.State(game)))
            // Up from Resume wraps round to Quit to menu.
            .Press("Escape").Press("Up").Press("Return")
            .Then(0.2f, () => Assert.Equal("MainMenu", Harness.State(game)));
        Harness.Run(game);
    }

    [Fact]
    public void Continue_StartsAtTheSavedWave()
    {
        Harness.NewSaveHome("{\"Wave\":3,\"Fullscreen\":false}");
        using var game = new SpellGame();
        new Script(game)
            .Press("Return").Press("Return").Press("Down").Press("Return")
            .Then(0.2f, () =>
            {
                Assert.Equal("Playing", Harness.State(game));
                Assert.Equal(3, Harness.Get<EnemySystem>(game, "_enemies").StartWave);
            });
        Harness.Run(game);
    }

    [Fact]
    public void WithNoWaveToContinue_TheSecondItemIsQuit_WhichSavesAndExits()
    {
        // With no save there is no Continue, so the second row is Quit.
        Harness.NewSaveHome(saveJson: null);
        using var game = new SpellGame();
        new Script(game)
            .Press("Return").Press("Return").Press("Down").Press("Return")
            .Then(5f, () => Assert.Fail("the game did not quit"));
        Harness.Run(game);
        // Quitting writes the save file that did not exist before.
        Assert.True(SaveSystem.Exists);
    }
}
