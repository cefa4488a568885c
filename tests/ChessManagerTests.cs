/*
 * Exercises ChessManager and the square and piece scripts through a built scene. Taps become game
 * moves, and each test checks both the engine's state in Game and the transforms, tags, meshes,
 * materials and renderers of the scene objects. Most tests begin from Table.StartHumans and enter
 * moves with Table.Taps or with pairs of Scene.Tap calls. Scene.RunUntilStill steps frames until
 * the pieces stop and returns false if they don't stop within the limit. Positions are compared
 * with Vector3's ==, which counts vectors closer than 1e-5 as equal. The autosave file, Game and
 * ChessManager's static flags are shared by all tests.
 */
using System;
using System.IO;
using System.Linq;
using ChessEngine.Model;
using GooglePlayGames;
using UnityEngine;
using Xunit;

/// <summary>
/// The jobs of ChessManager and the piece and square scripts, through the example's scene.
/// </summary>
public class ChessManagerTests
{
    /// <summary>
    /// Scale of a piece in play. Assert.Equal reaches Vector3's ==, so small float differences left
    /// by animation still compare equal.
    /// </summary>
    private static readonly Vector3 FullScale = new Vector3(0.9f, 0.8f, 0.9f);

    [Fact]
    public void StartWithoutAutosaveBeginsHumanWhiteAgainstComputerBlackAtLevelTwo()
    {
        ChessManager manager = Table.Start();

        Assert.Equal(2, Game.DifficultyLevel);
        Assert.Equal(Player.PlayerIntellegenceNames.Human, Game.PlayerWhite.Intellegence);
        Assert.Equal(Player.PlayerIntellegenceNames.Computer, Game.PlayerBlack.Intellegence);
        Assert.Empty(Game.MoveHistory);
        // Each of the 64 squares must be named after its board square and hold the scene piece
        // whose engine piece stands there, or no piece when the square is empty.
        SquareBehaviourScript[] squares = manager.GetComponentsInChildren<SquareBehaviourScript>();
        Assert.Equal(64, squares.Length);
        foreach (SquareBehaviourScript square in squares)
        {
            Assert.Equal("Square_" + square.Square.Name, square.gameObject.name);
            Assert.Same(square.Square.Piece, square.Piece == null ? null : square.Piece.GetComponent<PieceBehaviourScript>().Piece);
        }
        // Speed 15 is the settled value; the resume test below sees 100 while the restored
        // position is being laid out.
        Assert.All(manager.GetComponentsInChildren<PiecesBehaviourScript>(), pieces => Assert.Equal(15, pieces.Speed));
    }

    [Fact]
    public void StartResumesTheAutosavedGameElseANewOne()
    {
        ChessManager manager = Table.Start();
        manager.StartNewGame(5, Player.PlayerIntellegenceNames.Human, Player.PlayerIntellegenceNames.Human);
        Table.Taps(manager, "e2e4", "d7d5", "e4d5", "g8f6");

        // A fresh scene reads the same autosave file. BackupGamePath is set before StartChess so
        // that the four moves just played come back, together with level 5, depth 5 and a
        // 10-minute clock.
        manager = Scene.Build();
        Host.Frame();
        Game.BackupGamePath = Table.BackupPath;
        manager.StartChess();
        // While the restored position is laid out, every piece set runs at Speed 100. Once the
        // scene is still, Speed drops to 15 and the pieces sit where the moves left them, with the
        // captured black d-pawn set aside at x below -8.
        Assert.All(manager.GetComponentsInChildren<PiecesBehaviourScript>(), pieces => Assert.Equal(100, pieces.Speed));
        Assert.Equal(4, Game.MoveHistory.Count);
        Assert.Equal(5, Game.DifficultyLevel);
        Assert.Equal(5, Game.MaximumSearchDepth);
        Assert.Equal(TimeSpan.FromMinutes(10), Game.ClockTime);
        Assert.Equal(Player.PlayerIntellegenceNames.Human, Game.PlayerBlack.Intellegence);
        Assert.True(Scene.RunUntilStill(manager, 30));
        Assert.All(manager.GetComponentsInChildren<PiecesBehaviourScript>(), pieces => Assert.Equal(15, pieces.Speed));
        Assert.Equal(Table.At(manager, "d5"), manager.Pieces[Piece.PieceIdentifierCodes.WhitePawn5].transform.position);
        Assert.True(manager.Pieces[Piece.PieceIdentifierCodes.BlackPawn4].transform.position.x < -8);

        // A file that can't be read as a game gives a new game at the default level 2.
        File.WriteAllText(Table.BackupPath, "DifficultyLevel five");
        Table.Start(true);
        Assert.Empty(Game.MoveHistory);
        Assert.Equal(2, Game.DifficultyLevel);
    }

    [Fact]
    public void NewGamePutsEveryPieceBackAsNew()
    {
        ChessManager manager = Table.StartHumans();
        // White's a-pawn captures on b5, a6, b7 and a8 and promotes there, so the same scene
        // object becomes a queen.
        Table.Taps(manager, "a2a4", "b7b5", "a4b5", "a7a6", "b5a6", "c8b7", "a6b7", "b8c6", "b7a8");
        GameObject promoted = manager.Pieces[Piece.PieceIdentifierCodes.WhitePawn1];
        Assert.Equal("Queen", promoted.tag);
        // Hiding the captured pieces first checks that a new game shows them again.
        manager.ShowCapturedPieces(false);

        // The new game must undo the promotion on the same object: tag and mesh back to pawn, and
        // every piece shown, unmarked, full-size and on its square. The level 3 settings follow: a
        // 6-minute clock and depth 3.
        manager.StartNewGame(3, Player.PlayerIntellegenceNames.Human, Player.PlayerIntellegenceNames.Computer);
        Assert.True(Scene.RunUntilStill(manager, 30));

        Assert.Equal("Pawn", promoted.tag);
        Assert.StartsWith("Pawn", promoted.GetComponent<MeshFilter>().mesh.name);
        foreach (PieceBehaviourScript piece in manager.GetComponentsInChildren<PieceBehaviourScript>())
        {
            Assert.True(piece.GetComponent<Renderer>().enabled);
            Assert.False(piece.Selected || piece.InCheck || piece.InCheckMate);
            Assert.Equal(FullScale, piece.transform.localScale);
            Assert.Equal(piece.Square.transform.position, piece.transform.position);
        }
        Assert.Equal("Square_a2", promoted.GetComponent<PieceBehaviourScript>().Square.name);
        Assert.Equal(TimeSpan.FromMinutes(6), Game.ClockTime);
        Assert.Equal(3, Game.MaximumSearchDepth);
    }

    [Fact]
    public void TapOnAPieceShowsItsLegalAndForbiddenTargets()
    {
        ChessManager manager = Table.StartHumans();
        // the knight on c3 is pinned to its king by the bishop on b4
        Table.Taps(manager, "e2e4", "e7e6", "d2d4", "f8b4", "b1c3", "a7a6");
        SquareBehaviourScript[] squares = manager.GetComponentsInChildren<SquareBehaviourScript>();

        // Tapping the pinned knight selects it but marks no target square. All five of its knight
        // moves are marked forbidden instead, and a second tap clears them.
        Scene.Tap(manager, "c3");
        Assert.True(manager.Pieces[Piece.PieceIdentifierCodes.WhiteQueensKnight].GetComponent<PieceBehaviourScript>().Selected);
        Assert.DoesNotContain(squares, s => s.Selected);
        Assert.Equal(new[] { "a4", "b1", "b5", "d5", "e2" }, squares.Where(s => s.Forbiden).Select(s => s.Square.Name).OrderBy(n => n));
        Scene.Tap(manager, "c3");
        Assert.DoesNotContain(squares, s => s.Forbiden);

        Scene.Tap(manager, "g2");
        // A free pawn on g2 gets its two pushes, g3 and g4, as selected squares; the second tap
        // deselects it.
        Assert.Equal(new[] { "g3", "g4" }, squares.Where(s => s.Selected).Select(s => s.Square.Name).OrderBy(n => n));
        Scene.Tap(manager, "g2");

        // refused: the other side, a computer side, and while Speed is 100 or more
        Scene.Tap(manager, "h7");
        Game.PlayerWhite.Intellegence = Player.PlayerIntellegenceNames.Computer;
        Scene.Tap(manager, "g2");
        Game.PlayerWhite.Intellegence = Player.PlayerIntellegenceNames.Human;
        // Only the first piece set's Speed is raised, and that is enough to refuse the tap.
        manager.GetComponentsInChildren<PiecesBehaviourScript>()[0].Speed = 100;
        Scene.Tap(manager, "g2");
        // After each refused tap, nothing may be selected.
        Assert.Null(manager.getSelectedPiece());
    }

    [Fact]
    public void MoveByTapsAnimatesThePieceAndSetsTheCapturedOneAside()
    {
        ChessManager manager = Table.StartHumans();
        int onMove = 0;
        int landed = 0;
        int changed = 0;
        // Each of the three events must fire exactly once for one move.
        manager.PieceOnMove += () => onMove++;
        manager.PiecePositionChanged += () => landed++;
        manager.BoardPositionChanged += () => changed++;
        Table.Taps(manager, "e2e4");
        Assert.Equal(Table.At(manager, "e4"), manager.Pieces[Piece.PieceIdentifierCodes.WhitePawn5].transform.position);
        Assert.Equal(new[] { 1, 1, 1 }, new[] { onMove, landed, changed });

        // with Jump the piece travels an arc above the board
        manager.Jump = true;
        Transform pawn = manager.Pieces[Piece.PieceIdentifierCodes.BlackPawn4].transform;
        Scene.Tap(manager, "d7");
        Scene.Tap(manager, "d5");
        // Frames are stepped here rather than with RunUntilStill so that the pawn's height can be
        // sampled each frame. The arc must rise above 0.5 and still land exactly on d5.
        float highest = 0;
        while (!Scene.IsStill(manager))
        {
            Host.Frame();
            highest = Math.Max(highest, pawn.position.y);
        }
        Assert.True(highest > 0.5f);
        Assert.Equal(Table.At(manager, "d5"), pawn.position);

        manager.ShowCapturedPieces(false);
        Table.Taps(manager, "e4d5");
        // With captured pieces hidden, the pawn taken on d5 moves off to x below -8, shrinks to
        // (0.6, 0.5, 0.6) and is not drawn, while the capturing pawn ends on d5.
        Assert.True(pawn.position.x < -8);
        Assert.Equal(new Vector3(0.6f, 0.5f, 0.6f), pawn.localScale);
        Assert.False(pawn.GetComponent<Renderer>().enabled);
        Assert.Equal(Table.At(manager, "d5"), manager.Pieces[Piece.PieceIdentifierCodes.WhitePawn5].transform.position);
    }

    [Fact]
    public void SpecialMovesMoveTheRookTakeThePassedPawnAndPromote()
    {
        ChessManager manager = Table.StartHumans();
        // e5d6 is an en passant capture: the black d-pawn that has just passed is set aside
        // although nothing stood on d6.
        Table.Taps(manager, "e2e4", "a7a6", "e4e5", "d7d5", "e5d6");
        Assert.True(manager.Pieces[Piece.PieceIdentifierCodes.BlackPawn4].transform.position.x < -8);

        // The pawn goes on to take on c7 and d8 and promotes. Tag and mesh change on the same
        // object, and the new queen checks the king on e8.
        Table.Taps(manager, "g8f6", "d6c7", "b8c6", "c7d8");
        GameObject promoted = manager.Pieces[Piece.PieceIdentifierCodes.WhitePawn5];
        Assert.Equal("Queen", promoted.tag);
        Assert.Same(manager.meshQueen, promoted.GetComponent<MeshFilter>().mesh);
        Assert.True(manager.Pieces[Piece.PieceIdentifierCodes.BlackKing].GetComponent<PieceBehaviourScript>().InCheck);

        // After the king takes on d8, white castles short with e1g1, and the rook must follow from
        // h1 to f1.
        Table.Taps(manager, "e8d8", "g1f3", "h7h6", "f1c4", "h6h5", "e1g1");
        Assert.Equal(Table.At(manager, "g1"), manager.Pieces[Piece.PieceIdentifierCodes.WhiteKing].transform.position);
        Assert.Equal(Table.At(manager, "f1"), manager.Pieces[Piece.PieceIdentifierCodes.WhiteKingsRook].transform.position);
    }

    [Fact]
    public void CheckAndCheckmateMarkTheKingAndMateEndsTheGame()
    {
        ChessManager manager = Table.StartHumans();
        PieceBehaviourScript blackKing = manager.Pieces[Piece.PieceIdentifierCodes.BlackKing].GetComponent<PieceBehaviourScript>();
        PiecesBehaviourScript black = blackKing.GetComponentInParent<PiecesBehaviourScript>();
        // Qh5 after e4 f5 checks the king along the h5-e8 diagonal, so the king shows its set's
        // check material. Then g6 blocks the check and clears the mark.
        Table.Taps(manager, "e2e4", "f7f5", "d1h5");
        Assert.True(blackKing.InCheck);
        Assert.Same(black.MatCheck, blackKing.GetComponent<Renderer>().material);
        Table.Taps(manager, "g7g6");
        Assert.False(blackKing.InCheck);

        manager.StartNewGame(2, Player.PlayerIntellegenceNames.Human, Player.PlayerIntellegenceNames.Human);
        // Fool's mate: the mated king shows the capturable material, and undo is refused with -1
        // while all four moves stay.
        Table.Taps(manager, "f2f3", "e7e5", "g2g4", "d8h4");
        PieceBehaviourScript whiteKing = manager.Pieces[Piece.PieceIdentifierCodes.WhiteKing].GetComponent<PieceBehaviourScript>();
        Assert.True(whiteKing.InCheckMate);
        Assert.Same(whiteKing.GetComponentInParent<PiecesBehaviourScript>().MatCapturable, whiteKing.GetComponent<Renderer>().material);
        Assert.Equal(-1, manager.UndoMove());
        Assert.Equal(4, Game.MoveHistory.Count);
    }

    [Fact]
    public void UndoBringsTheCapturedPieceBackAndReturnsIt()
    {
        ChessManager manager = Table.StartHumans();
        // With no moves played, undo returns -1.
        Assert.Equal(-1, manager.UndoMove());
        Table.Taps(manager, "e2e4", "d7d5", "e4d5");

        // Undoing a capture returns the captured piece's identifier code, and that pawn comes back
        // to d5 at full scale.
        Assert.Equal((int)Piece.PieceIdentifierCodes.BlackPawn4, manager.UndoMove());
        Assert.True(Scene.RunUntilStill(manager, 30));
        Transform pawn = manager.Pieces[Piece.PieceIdentifierCodes.BlackPawn4].transform;
        Assert.Equal(Table.At(manager, "d5"), pawn.position);
        Assert.Equal(FullScale, pawn.localScale);
        Assert.Equal(Table.At(manager, "e4"), manager.Pieces[Piece.PieceIdentifierCodes.WhitePawn5].transform.position);
        // Here -1 means the move taken back captured nothing: the undo still happens and leaves
        // one move.
        Assert.Equal(-1, manager.UndoMove());
        Assert.True(Scene.RunUntilStill(manager, 30));
        Assert.Single(Game.MoveHistory);
    }

    [Fact]
    public void UndoOfACastlingTakesTheRookBackToo()
    {
        ChessManager manager = Table.StartHumans();
        Table.Taps(manager, "e2e4", "e7e5", "g1f3", "b8c6", "f1c4", "f8c5", "e1g1");

        // Undoing O-O must send the king back to e1 and the rook back to h1.
        manager.UndoMove();
        Assert.True(Scene.RunUntilStill(manager, 30));
        Assert.Equal(Table.At(manager, "e1"), manager.Pieces[Piece.PieceIdentifierCodes.WhiteKing].transform.position);
        Assert.Equal(Table.At(manager, "h1"), manager.Pieces[Piece.PieceIdentifierCodes.WhiteKingsRook].transform.position);
    }

    [Fact]
    public void ShowCapturedPiecesHidesOrShowsOnlyPiecesOutOfPlay()
    {
        ChessManager manager = Table.StartHumans();
        Table.Taps(manager, "e2e4", "d7d5", "e4d5");
        Renderer captured = manager.Pieces[Piece.PieceIdentifierCodes.BlackPawn4].GetComponent<Renderer>();

        manager.ShowCapturedPieces(false);
        Assert.False(captured.enabled);
        // 31 of the 32 pieces stay drawn; only the piece out of play is hidden.
        Assert.Equal(31, manager.Pieces.Values.Count(p => p.GetComponent<Renderer>().enabled));
        manager.ShowCapturedPieces(true);
        Assert.True(captured.enabled);
    }

    [Fact]
    public void StopResumeAndStalemateEndOrGoOnWithTheGame()
    {
        ChessManager manager = Table.StartHumans();
        Table.Taps(manager, "e2e4");

        // While the game is stopped, undo is refused with -1 and the history keeps its move. After
        // ResumeGame the undo goes through.
        manager.StopGame();
        Assert.Equal(-1, manager.UndoMove());
        Assert.Single(Game.MoveHistory);
        manager.ResumeGame();
        manager.UndoMove();
        Assert.Empty(Game.MoveHistory);
        Assert.True(Scene.RunUntilStill(manager, 30));

        Table.Taps(manager, "e2e4");
        // InStalemate marks both kings as in check, after which undo is refused.
        manager.InStalemate();
        Assert.True(manager.Pieces[Piece.PieceIdentifierCodes.WhiteKing].GetComponent<PieceBehaviourScript>().InCheck);
        Assert.True(manager.Pieces[Piece.PieceIdentifierCodes.BlackKing].GetComponent<PieceBehaviourScript>().InCheck);
        Assert.Equal(-1, manager.UndoMove());
    }

    [Fact]
    public void EveryNewGameMoveAndUndoIsAutosaved()
    {
        ChessManager manager = Table.StartHumans();
        // A move adds a Move line naming its kind and squares to the autosave, and undoing it
        // removes the line again.
        Assert.DoesNotContain("\nMove ", File.ReadAllText(Table.BackupPath));
        Table.Taps(manager, "e2e4");
        Assert.Contains("\nMove Standard e2 e4", File.ReadAllText(Table.BackupPath));
        manager.UndoMove();
        Assert.DoesNotContain("\nMove ", File.ReadAllText(Table.BackupPath));
    }

    [Fact]
    public void MultiplayerSendsTheMoveAndLeavesTheComputerSideAlone()
    {
        ChessManager manager = Table.Start();
        // These flags are static, so they are reset in finally to keep later tests single-player.
        ChessManager.Multiplayer = true;
        ChessManager.Connected = true;
        PlayGamesPlatform.Instance.RealTime.SentMessages.Clear();
        try
        {
            Scene.Tap(manager, "e2");
            Scene.Tap(manager, "e4");
            // The assertion expects the scene not to settle within 1 s, and the history afterwards
            // holds only the human move.
            Assert.False(Scene.RunUntilStill(manager, 1));
        }
        finally
        {
            ChessManager.Multiplayer = false;
            ChessManager.Connected = false;
        }

        // Exactly one reliable message is sent: the MoveToText operation byte followed by the
        // ASCII characters of e2 and e4.
        RealTimeClient.Message message = Assert.Single(PlayGamesPlatform.Instance.RealTime.SentMessages);
        Assert.True(message.Reliable);
        Assert.Equal(new byte[] { (byte)MultiplayerOperations.MoveToText, (byte)'e', (byte)'2', (byte)'e', (byte)'4' }, message.Data);
        Assert.Single(Game.MoveHistory);
    }

    [Fact]
    public void SquareSetMaterialKeepsItsHighlightOnTop()
    {
        ChessManager manager = Table.StartHumans();
        SquareBehaviourScript e4 = manager.Squares["e4"].GetComponent<SquareBehaviourScript>();
        Renderer renderer = e4.GetComponent<Renderer>();
        Material wood = new Material { name = "Wood" };
        // Selecting e2 marks e4 as a target. A material set on e4 while it is marked leaves the
        // highlight showing, and deselecting shows the new material.
        Scene.Tap(manager, "e2");

        e4.SetMaterial(wood);
        Assert.Same(e4.GetComponentInParent<SquaresBehaviourScript>().matWhiteSelected, renderer.material);
        Scene.Tap(manager, "e2");
        Assert.Same(wood, renderer.material);
    }

    [Fact]
    public void TheExampleStartsTheGameAndPassesTapsOn()
    {
        // The autosave in the documents folder is removed before Program.Main runs; afterwards the
        // history must hold two moves.
        File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Autosave.chess"));
        TextReader input = Console.In;
        TextWriter output = Console.Out;
        StringWriter printed = new StringWriter();
        try
        {
            // Console input and output are swapped for the run and restored in finally. The input
            // holds the two taps, e2 and e4.
            Console.SetIn(new StringReader("e2\ne4\n"));
            Console.SetOut(printed);
            Program.Main();
        }
        finally
        {
            Console.SetIn(input);
            Console.SetOut(output);
        }

        Assert.Equal(2, Game.MoveHistory.Count);
        // The printed text is split on "aside:". The piece before the last split must show rank 4
        // with a white pawn on the e-file and rank 2 without one.
        string[] boards = printed.ToString().Split("aside:");
        Assert.Contains("4 . . . . P . . . ", boards[boards.Length - 2]);
        Assert.Contains("2 P P P P . P P P ", boards[boards.Length - 2]);
    }
}
