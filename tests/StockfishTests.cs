/*
 * Drives ChessManager through board taps with Stockfish switched on. The first test checks that
 * black's reply to white's second move is the move Search reported as best. The second test stops
 * the engine's thread and checks that black's Brain thinks and replies instead. Event handlers are
 * removed in finally blocks so they do not outlive the test.
 */
using System;
using System.Diagnostics;
using ChessEngine.Model;
using ChessEngine.Model.AI;
using StockFish;
using Xunit;

/// <summary>
/// Job 9: Debian's stockfish playing the computer side, and the built-in brain when it is gone.
/// </summary>
public class StockfishTests
{
    [Fact]
    public void AfterTheFirstTwoMovesStockfishsBestMoveIsPlayed()
    {
        ChessManager manager = Table.Start();
        manager.Stockfish = true;
        string best = null;
        // The handler keeps the last BestMove seen when the position changes.
        Search.GameEvent handler = () => best = Search.BestMove;
        Search.BoardPositionChanged += handler;
        try
        {
            Table.Taps(manager, "e2e4");
            // After the first tap no position change is expected to report a best move.
            Assert.Null(best);
            Table.Taps(manager, "d2d4");
        }
        finally
        {
            Search.BoardPositionChanged -= handler;
        }

        Move last = Game.MoveHistory.Last;
        Assert.Equal(4, Game.MoveHistory.Count);
        // BestMove is compared as the from and to square names joined, such as "d7d5".
        Assert.Equal(best, last.From.Name + last.To.Name);
    }

    [Fact]
    public void WithTheProgramGoneTheBrainPlays()
    {
        ChessManager manager = Table.Start();
        manager.Stockfish = true;
        Table.Taps(manager, "e2e4");
        // a new engine ends the game's program, and is ended in turn
        new Engine().Dispose();
        Stopwatch clock = Stopwatch.StartNew();
        // This waits at most five seconds for thread 0's exit flag, so the test cannot hang here.
        while (!Engine.Threads[0].exit && clock.Elapsed.TotalSeconds < 5)
        {
            System.Threading.Thread.Sleep(5);
        }
        bool brainThought = false;
        Brain.BrainEvent handler = () => brainThought = true;
        Game.PlayerBlack.Brain.ThinkingBeginningEvent += handler;
        try
        {
            Table.Taps(manager, "d2d4");
        }
        finally
        {
            Game.PlayerBlack.Brain.ThinkingBeginningEvent -= handler;
        }

        // The event shows that black's second reply came from the brain, giving 4 moves in all.
        Assert.True(brainThought);
        Assert.Equal(4, Game.MoveHistory.Count);
    }
}
