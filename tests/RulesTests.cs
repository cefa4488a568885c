/*
 * Plays short games on the static Game through Table.NewGame and Table.Play, then checks pins,
 * castling, en passant, promotion, mate, stalemate, undo and the autosave file. MovesOf asks the
 * piece on a square for its moves. It can also pass a list that collects the moves ruled out. Each
 * test opens with NewGame because Game and Board are shared state carried over from earlier tests.
 */
using System.IO;
using System.Linq;
using ChessEngine.Model;
using Xunit;

/// <summary>
/// The rules and the autosave of the chess engine, played on Game alone.
/// </summary>
public class RulesTests
{
    /// <summary>
    /// Throws if the square is empty, since Piece is used without a check.
    /// </summary>
    private static Moves MovesOf(string square, Moves forbiden = null)
    {
        Moves moves = new Moves();
        // As the pin test shows, legal moves go into moves, and moves that are ruled out go into
        // forbiden when it is given.
        Board.GetSquare(square).Piece.GenerateLegalAndForbidenMoves(moves, forbiden);
        return moves;
    }

    [Fact]
    public void APinnedPieceHasOnlyForbiddenMoves()
    {
        Table.NewGame();
        // This leaves the knight on c3 on the diagonal b4-c3-d2-e1, pinned by the bishop against
        // the king, because d2 was emptied by d2d4.
        Table.Play("e2e4", "e7e6", "d2d4", "f8b4", "b1c3", "a7a6");
        Moves forbiden = new Moves();

        Assert.Empty(MovesOf("c3", forbiden));
        // These are the knight's five empty or enemy squares from c3; a2, d1 and e4 hold white
        // pieces. They are sorted because the collection order is not checked.
        Assert.Equal(new[] { "a4", "b1", "b5", "d5", "e2" }, forbiden.Select(m => m.To.Name).OrderBy(n => n));
    }

    [Fact]
    public void CastlingNeedsAnUnmovedKingAndRookAndNoCheckOnTheWay()
    {
        Table.NewGame();
        // Play finds the first legal king move to g1, which must be the castling move once f1 and
        // g1 are empty.
        Table.Play("e2e4", "e7e5", "g1f3", "b8c6", "f1c4", "f8c5", "e1g1");
        Assert.Equal(Move.MoveNames.CastleKingSide, Game.MoveHistory.Last.Name);
        Assert.Equal("O-O", Game.MoveHistory.Last.Description);
        Assert.Equal(Piece.PieceIdentifierCodes.WhiteKingsRook, Board.GetSquare("f1").Piece.IdentifierCode);
        Assert.Null(Board.GetSquare("h1").Piece);

        // the bishop on a6 watches f1
        Table.NewGame();
        // From a6 the bishop sees b5, c4, d3 and e2 (empty after e2e4) up to f1, so castling is
        // refused although the path is clear.
        Table.Play("e2e4", "b7b6", "g2g3", "c8a6", "f1g2", "b8c6", "g1f3", "g8f6");
        Assert.DoesNotContain(MovesOf("e1"), m => m.Name == Move.MoveNames.CastleKingSide);

        // the king has been away and back
        Table.NewGame();
        // The king is back on e1, yet castling stays refused, so any earlier king move counts.
        Table.Play("e2e4", "e7e5", "g1f3", "b8c6", "f1c4", "f8c5", "e1e2", "g8f6", "e2e1", "a7a6");
        Assert.DoesNotContain(MovesOf("e1"), m => m.Name == Move.MoveNames.CastleKingSide);
    }

    [Fact]
    public void EnPassantTakesThePassedPawnOnlyAtOnce()
    {
        Table.NewGame();
        // d7d5 makes en passant possible only for white's next move; playing h2h3 first is
        // expected to lose it.
        Table.Play("e2e4", "a7a6", "e4e5", "d7d5", "h2h3", "h7h6");
        Assert.DoesNotContain(MovesOf("e5"), m => m.Name == Move.MoveNames.EnPassent);

        Table.NewGame();
        // No piece stands on d6, so the move Play finds there is the en passant capture, taking
        // the pawn on d5.
        Table.Play("e2e4", "a7a6", "e4e5", "d7d5", "e5d6");
        Move move = Game.MoveHistory.Last;
        Assert.Equal(Move.MoveNames.EnPassent, move.Name);
        Assert.Equal(Piece.PieceIdentifierCodes.BlackPawn4, move.PieceCaptured.IdentifierCode);
        Assert.Null(Board.GetSquare("d5").Piece);
        Assert.Equal("exd6", move.Description);
    }

    [Fact]
    public void PromotionOffersQueenFirstAndIsUndone()
    {
        Table.NewGame();
        // The a-pawn captures on b5, a6 and b7, then stands beside the rook on a8.
        Table.Play("a2a4", "b7b5", "a4b5", "a7a6", "b5a6", "c8b7", "a6b7", "b8c6");
        Assert.Equal(new[] { Move.MoveNames.PawnPromotionQueen, Move.MoveNames.PawnPromotionRook, Move.MoveNames.PawnPromotionBishop, Move.MoveNames.PawnPromotionKnight }, MovesOf("b7").Where(m => m.To.Name == "a8").Select(m => m.Name));

        // Play takes the first move to a8, which by the order checked above is the queen
        // promotion.
        Table.Play("b7a8");
        Piece pawn = Board.GetSquare("a8").Piece;
        Assert.Equal(Piece.PieceNames.Queen, pawn.Name);
        Assert.True(pawn.HasBeenPromoted);
        Assert.Equal("bxa8=Q", Game.MoveHistory.Last.Description);

        Game.UndoMove();
        // Undo must restore the same Piece object as a pawn, not a new one, and must bring the
        // captured rook back off white's list.
        Assert.Same(pawn, Board.GetSquare("b7").Piece);
        Assert.Equal(Piece.PieceNames.Pawn, pawn.Name);
        Assert.False(pawn.HasBeenPromoted);
        Piece rook = Board.GetSquare("a8").Piece;
        Assert.Equal(Piece.PieceIdentifierCodes.BlackQueensRook, rook.IdentifierCode);
        Assert.True(rook.IsInPlay);
        Assert.DoesNotContain(rook, Game.PlayerWhite.CapturedEnemyPieces);
    }

    [Fact]
    public void CheckmateAndStalemateEndTheLoserWithoutMoves()
    {
        Table.NewGame();
        Table.Play("f2f3", "e7e5", "g2g4", "d8h4");
        Assert.Equal(Player.PlayerStatusNames.InCheckMate, Game.PlayerWhite.Status);
        // EnemyStatus holds the opponent's state after the move, Status the mover's.
        Assert.Equal(Player.PlayerStatusNames.InCheckMate, Game.MoveHistory.Last.EnemyStatus);
        Assert.Equal(Player.PlayerStatusNames.Normal, Game.MoveHistory.Last.Status);
        Assert.Equal("Qh4#", Game.MoveHistory.Last.Description);

        Table.NewGame();
        // The king ends on g6 with no legal move while not in check.
        Table.Play("e2e3", "a7a5", "d1h5", "a8a6", "h5a5", "h7h5", "h2h4", "a6h6", "a5c7", "f7f6", "c7d7", "e8f7", "d7b7", "d8d3", "b7b8", "d3h7", "b8c8", "f7g6", "c8e6");
        Assert.Equal(Player.PlayerStatusNames.InStalemate, Game.PlayerBlack.Status);
        Assert.Equal(Player.PlayerStatusNames.InStalemate, Game.MoveHistory.Last.EnemyStatus);
    }

    [Fact]
    public void UndoOfACaptureBringsThePieceBackInPlay()
    {
        Table.NewGame();
        Table.Play("e2e4", "d7d5", "e4d5");

        Game.UndoMove();
        Piece pawn = Board.GetSquare("d5").Piece;
        Assert.Equal(Piece.PieceIdentifierCodes.BlackPawn4, pawn.IdentifierCode);
        Assert.True(pawn.IsInPlay);
        Assert.Empty(Game.PlayerWhite.CapturedEnemyPieces);
        Assert.Equal(Piece.PieceIdentifierCodes.WhitePawn5, Board.GetSquare("e4").Piece.IdentifierCode);
        Assert.Same(Game.PlayerWhite, Game.PlayerToPlay);
        // The undone move goes to MoveRedoList and keeps its captured piece.
        Assert.Same(pawn, Game.MoveRedoList.Last.PieceCaptured);
    }

    [Fact]
    public void AnAutosaveIsReadBackAndACorruptOneRefused()
    {
        Table.NewGame();
        // These are set before the moves so that the file read next carries them.
        Game.DifficultyLevel = 7;
        Game.PlayerBlack.Intellegence = Player.PlayerIntellegenceNames.Computer;
        Table.Play("e2e4", "d7d5", "e4d5");
        string saved = File.ReadAllText(Table.BackupPath);
        Game.DifficultyLevel = 1;
        Table.NewGame();
        // The saved text is written back after NewGame so that LoadBackup reads the earlier game.
        File.WriteAllText(Table.BackupPath, saved);

        Assert.True(Game.LoadBackup());
        Assert.Equal(7, Game.DifficultyLevel);
        Assert.Equal(Player.PlayerIntellegenceNames.Computer, Game.PlayerBlack.Intellegence);
        Assert.Equal(3, Game.MoveHistory.Count);
        Assert.Equal(Piece.PieceIdentifierCodes.WhitePawn5, Board.GetSquare("d5").Piece.IdentifierCode);

        // An edited move list is expected to be refused.
        File.WriteAllText(Table.BackupPath, saved.Replace("e4 d5", "e4 e6"));
        Assert.False(Game.LoadBackup());
        File.WriteAllText(Table.BackupPath, "chess");
        Assert.False(Game.LoadBackup());
        // After the refusals the previously loaded game and level 7 remain.
        Assert.Equal(3, Game.MoveHistory.Count);
        Assert.Equal(7, Game.DifficultyLevel);
    }
}
