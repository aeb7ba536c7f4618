/*
 * Entry point that creates the game, runs its loop, and disposes it when the loop ends.
 */
using SpellCaster;

internal class Program
{
    static void Main(string[] args)
    {
        using var game = new SpellGame();
        game.Run();
    }
}
