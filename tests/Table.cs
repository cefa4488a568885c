using System.IO;
using ChessEngine.Model;
using UnityEngine;
using Xunit;

// Game and the scene are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh scene started as the program starts it, and moves played by taps or on the engine.
/// </summary>
internal static class Table
{
    public static readonly string BackupPath = Path.Combine(Path.GetTempPath(), "chess-tests-autosave.chess");

    /// <summary>
    /// The example's scene after its first frame, the autosave pointed at the tests' own file
    /// (removed unless kept), then StartChess.
    /// </summary>
    public static ChessManager Start(bool keepBackup = false)
    {
        ChessManager manager = Scene.Build();
        Host.Frame();
        Game.BackupGamePath = BackupPath;
        if (!keepBackup)
        {
            File.Delete(BackupPath);
        }
        manager.StartChess();
        Assert.True(Scene.RunUntilStill(manager, 30));
        return manager;
    }

    /// <summary>
    /// Started, then a new game at level 2 with both sides human.
    /// </summary>
    public static ChessManager StartHumans()
    {
        ChessManager manager = Start();
        manager.StartNewGame(2, Player.PlayerIntellegenceNames.Human, Player.PlayerIntellegenceNames.Human);
        Assert.True(Scene.RunUntilStill(manager, 30));
        return manager;
    }

    /// <summary>
    /// Each move ("e2e4") as two taps, the board let come to rest after each.
    /// </summary>
    public static void Taps(ChessManager manager, params string[] moves)
    {
        foreach (string move in moves)
        {
            Scene.Tap(manager, move.Substring(0, 2));
            Scene.Tap(manager, move.Substring(2, 2));
            Assert.True(Scene.RunUntilStill(manager, 30), move);
        }
    }

    /// <summary>
    /// A new game on the engine alone, both sides human, autosaved to the tests' file.
    /// </summary>
    public static void NewGame()
    {
        Game.BackupGamePath = BackupPath;
        Game.PlayerWhite.Intellegence = Player.PlayerIntellegenceNames.Human;
        Game.PlayerBlack.Intellegence = Player.PlayerIntellegenceNames.Human;
        Game.New();
    }

    /// <summary>
    /// Each move ("e2e4") made on the engine: the first legal move of that piece to that square.
    /// </summary>
    public static void Play(params string[] moves)
    {
        foreach (string text in moves)
        {
            Moves legal = new Moves();
            Board.GetSquare(text.Substring(0, 2)).Piece.GenerateLegalMoves(legal);
            Move move = legal.Find(m => m.To.Name == text.Substring(2, 2));
            Assert.True(move != null, text);
            Game.MakeAMove(move.Name, move.Piece, move.To);
        }
    }

    public static Vector3 At(ChessManager manager, string square)
    {
        return manager.Squares[square].transform.position;
    }
}
