/*
 * Drives the computer player both through a scene and through Game directly. A level is set on
 * Game's static settings, a search is started, and each test waits on the brain's IsThinking flag
 * or on the scene to settle before it checks Game.MoveHistory. Game, its players and the thinking
 * event are static and shared by all tests, so each test begins with Table.Start or Table.NewGame.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ChessEngine.Model;
using ChessEngine.Model.AI;
using UnityEngine;
using Xunit;

/// <summary>
/// The computer player: jobs 8 and 10 through the scene, and the brain's own rules.
/// </summary>
public class BrainTests
{
    /// <summary>
    /// The settings ChessManager.StartGame gives a level, set on Game alone.
    /// </summary>
    private static void Level(int depth, int minutes)
    {
        // Only Game's static settings change here; no scene object is touched. The clock gets the
        // level's minutes with no increment and no fixed time per move.
        Game.MaximumSearchDepth = depth;
        Game.ClockMaxMoves = 120;
        Game.ClockTime = TimeSpan.FromMinutes(minutes);
        Game.ClockIncrementPerMove = TimeSpan.Zero;
        Game.ClockFixedTimePerMove = TimeSpan.Zero;
        Game.UseRandomOpeningMoves = true;
    }

    private static bool Wait(Func<bool> condition, double seconds)
    {
        // Polls every 5 ms, then checks once more after the loop, so a condition that became true
        // during the last sleep still counts. With seconds = 5 and a condition that is never true,
        // it returns false after about 5 s instead of throwing.
        Stopwatch clock = Stopwatch.StartNew();
        while (!condition() && clock.Elapsed.TotalSeconds < seconds)
        {
            Thread.Sleep(5);
        }
        return condition();
    }

    [Fact]
    public void TheComputerAnswersAMoveAndCountsDown()
    {
        ChessManager manager = Table.Start();
        manager.StartNewGame(4, Player.PlayerIntellegenceNames.Human, Player.PlayerIntellegenceNames.Computer);
        List<double> countdown = new List<double>();
        // The listener stays on the static event after this test ends.
        ChessManager.thinkingEvent.AddListener(seconds => countdown.Add(seconds));

        Table.Taps(manager, "e2e4");

        // The assertion expects the computer's reply to be played when Taps returns: two moves,
        // the last by black.
        Assert.Equal(2, Game.MoveHistory.Count);
        Assert.Same(Game.PlayerBlack, Game.MoveHistory.Last.Piece.Player);
        // 4 s at level 4 when black begins, 0 after each move (from every ChessManager listening)
        Assert.Equal(new[] { 4.0 }, countdown.Where(seconds => seconds != 0));
        Assert.Equal(0, countdown.Last());
    }

    [Fact]
    public void DoMovePlaysTheThinkingSideAtOnce()
    {
        ChessManager manager = Table.Start();
        manager.StartNewGame(16, Player.PlayerIntellegenceNames.Computer, Player.PlayerIntellegenceNames.Human);
        // Steps frames until white's brain reports that it is searching at level 16, giving up
        // after 5 s.
        Assert.True(Wait(() =>
        {
            Host.Frame();
            return Game.PlayerWhite.Brain.IsThinking;
        }, 5));

        // DoMove must play the searching side's move at once: one move in history and a still
        // scene well within 5 s.
        Stopwatch clock = Stopwatch.StartNew();
        manager.DoMove();
        Assert.True(Scene.RunUntilStill(manager, 5));
        Assert.Single(Game.MoveHistory);
        Assert.True(clock.Elapsed.TotalSeconds < 5);
    }

    [Fact]
    public void TheBrainFindsAMateInOne()
    {
        Table.NewGame();
        Level(2, 4);
        // After 1.f3 e5 2.g4, black has mate in one. Depth 2 must find it, and the move is read
        // once IsThinking falls.
        Table.Play("f2f3", "e7e5", "g2g4");

        Game.Think();
        Assert.True(Wait(() => !Game.PlayerBlack.Brain.IsThinking, 10));
        Assert.Equal("Qh4#", Game.MoveHistory.Last.Description);
    }

    [Fact]
    public void AnUndoDuringASearchLeavesTheGameAsTheUndoMadeIt()
    {
        Table.NewGame();
        Level(32, 120);
        Table.Play("e2e4");
        int considered = 0;
        // The handler is removed in finally so the static brain's event does not keep it after the
        // test.
        Brain.BrainEvent handler = () => considered++;
        Game.PlayerBlack.Brain.MoveConsideredEvent += handler;
        try
        {
            Game.Think();
            Assert.True(Game.PlayerBlack.Brain.IsThinking);
            // Lets the depth-32 search run before the undo arrives in the middle of it.
            Thread.Sleep(300);
            Game.UndoMove();
        }
        finally
        {
            Game.PlayerBlack.Brain.MoveConsideredEvent -= handler;
        }

        // The brain must have stopped by now. The extra 200 ms gives a late result time to land,
        // and the checks show none was played.
        Assert.False(Game.PlayerBlack.Brain.IsThinking);
        Thread.Sleep(200);
        Assert.Empty(Game.MoveHistory);
        Assert.Same(Game.PlayerWhite, Game.PlayerToPlay);
        Assert.Equal(Piece.PieceIdentifierCodes.WhitePawn5, Board.GetSquare("e2").Piece.IdentifierCode);
    }
}
