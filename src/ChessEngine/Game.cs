/*
 * Keeps the one game in static state: the 32 Piece objects on the Board squares, the move history
 * and redo list, the side to play and the settings. MakeAMove and UndoMove change squares and
 * pieces under Sync, rebuild a Position from the board to set both players' statuses, write the
 * game to BackupGamePath and then fire BoardPositionChanged. LoadBackup checks every move of that
 * file on Position copies before anything is touched, then applies the settings and replays the
 * moves through New and MakeAMove. New, UndoMove and LoadBackup stop any Brain search before
 * taking the lock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace ChessEngine.Model
{
    /// <summary>
    /// The game under way: its players, its moves and settings. Every new game, move and undo is
    /// written to BackupGamePath, from which LoadBackup resumes it.
    /// </summary>
    public static class Game
    {
        #region Delegates and events

        public delegate void GameEvent();

        /// <summary>
        /// Fired after each move made or taken back.
        /// </summary>
        public static event GameEvent BoardPositionChanged;

        #endregion

        #region Attributes

        /// <summary>
        /// Held by whoever reads or changes the board: the computer's search runs on its own
        /// thread.
        /// </summary>
        internal static readonly object Sync = new object();

        /// <summary>
        /// The 32 pieces, by identifier code.
        /// </summary>
        internal static readonly Piece[] Pieces = new Piece[ChessConstants.COUNT_PIECES_PER_PLAYER * 2];

        /// <summary>
        /// The moves played, in order. UndoMove takes back its last one, and CurrentPosition reads
        /// the en passant square from it.
        /// </summary>
        private static readonly Moves moveHistory = new Moves();
        /// <summary>
        /// The moves taken back by UndoMove. Any new move and Reset empty it.
        /// </summary>
        private static readonly Moves moveRedoList = new Moves();

        #endregion

        /// <summary>
        /// The players come first because each Piece is built with its player. Reset then empties
        /// the squares and resets every piece.
        /// </summary>
        static Game()
        {
            PlayerWhite = new Player(Player.PlayerColour.White);
            PlayerBlack = new Player(Player.PlayerColour.Black);
            for (int code = 0; code < Pieces.Length; code++)
            {
                // Codes 0 to 15 belong to PlayerWhite and 16 to 31 to PlayerBlack.
                Pieces[code] = new Piece((Piece.PieceIdentifierCodes)code, code < ChessConstants.COUNT_PIECES_PER_PLAYER ? PlayerWhite : PlayerBlack);
            }
            Reset();
        }

        #region Accessors

        public static Player PlayerWhite { get; private set; }

        public static Player PlayerBlack { get; private set; }

        /// <summary>
        /// Set only by Reset, MakeAMove and UndoMove.
        /// </summary>
        public static Player PlayerToPlay { get; private set; }

        public static Moves MoveHistory
        {
            get { return moveHistory; }
        }

        public static Moves MoveRedoList
        {
            get { return moveRedoList; }
        }

        public static int DifficultyLevel { get; set; }

        public static int MaximumSearchDepth { get; set; }

        public static bool EnablePondering { get; set; }

        public static bool UseRandomOpeningMoves { get; set; }

        public static int ClockMaxMoves { get; set; }

        public static TimeSpan ClockTime { get; set; }

        public static TimeSpan ClockIncrementPerMove { get; set; }

        public static TimeSpan ClockFixedTimePerMove { get; set; }

        /// <summary>
        /// Save writes nothing while this is null or empty.
        /// </summary>
        public static string BackupGamePath { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// A new game: the pieces back on their start squares, White to play.
        /// </summary>
        public static void New()
        {
            // The search is stopped before Sync is taken: Stop joins the search thread, and that
            // thread locks Sync to play its move, so joining while holding Sync would never
            // return.
            StopThinking();
            lock (Sync)
            {
                Reset();
                Save();
            }
        }

        /// <summary>
        /// Plays the piece's move of that name to the square, when it is legal; else does nothing.
        /// </summary>
        public static void MakeAMove(Move.MoveNames moveName, Piece piece, Square square)
        {
            lock (Sync)
            {
                // A move of the side not to play is dropped without a save or an event.
                if (piece.Player != PlayerToPlay)
                {
                    return;
                }
                Moves moves = new Moves();
                piece.GenerateLegalMoves(moves);
                // The piece's own legal moves decide legality. The name picks among moves to the
                // same square, such as the four promotions.
                Move move = moves.Find(m => m.Name == moveName && m.To == square);
                if (move == null)
                {
                    return;
                }
                // Describe runs before the board changes because it looks up the other pieces'
                // legal moves to the target square.
                string description = Describe(move);
                if (move.PieceCaptured != null)
                {
                    // The captured piece's own square is emptied rather than the target square,
                    // which also covers a capture where the two differ.
                    move.PieceCaptured.Square.Piece = null;
                    move.PieceCaptured.IsInPlay = false;
                    PlayerToPlay.CapturedEnemyPieces.Add(move.PieceCaptured);
                }
                // The added move count is what CurrentPosition uses to decide castling rights.
                Place(move.Piece, move.To, 1);
                if (move.IsPromotion())
                {
                    // Position kinds count from 1 and PieceNames from 0, hence the minus one. A
                    // promotion to kind 5 becomes name 4, written "Q".
                    move.Piece.Name = (Piece.PieceNames)(Position.PromotionKinds[move.Name - Move.MoveNames.PawnPromotionQueen] - 1);
                    move.Piece.HasBeenPromoted = true;
                    description += "=" + "PNBRQK"[(int)move.Piece.Name];
                }
                MoveRook(move, false);
                moveHistory.Add(move);
                moveRedoList.Clear();
                // The side changes before UpdateStatuses, which judges the side now to play.
                PlayerToPlay = Opponent(PlayerToPlay);
                UpdateStatuses();
                move.Status = move.Piece.Player.Status;
                move.EnemyStatus = PlayerToPlay.Status;
                // A checkmate gets "#" and a check gets "+". Any other status, stalemate included,
                // adds nothing.
                move.Description = description + (move.EnemyStatus == Player.PlayerStatusNames.InCheckMate ? "#" : move.EnemyStatus == Player.PlayerStatusNames.InCheck ? "+" : string.Empty);
                Save();
            }
            // This fires after this method's lock is released. When Brain plays, it still holds
            // Sync around the call, and the handlers run on the search thread.
            SendBoardPositionChangeEvent();
        }

        /// <summary>
        /// Takes the last move back, after stopping a search under way without its move, and puts
        /// it on MoveRedoList.
        /// </summary>
        public static void UndoMove()
        {
            StopThinking();
            lock (Sync)
            {
                // With no move to take back nothing changes, and nothing is saved or fired.
                Move move = moveHistory.Last;
                if (move == null)
                {
                    return;
                }
                // The mover goes back first. For a plain capture the captured piece's square is
                // the target, and restoring it earlier would let Place empty that square again.
                Place(move.Piece, move.From, -1);
                if (move.IsPromotion())
                {
                    move.Piece.Name = Piece.PieceNames.Pawn;
                    move.Piece.HasBeenPromoted = false;
                }
                // The king has already gone back, and the rook then leaves its square beside the
                // king for the corner.
                MoveRook(move, true);
                if (move.PieceCaptured != null)
                {
                    move.PieceCaptured.Square.Piece = move.PieceCaptured;
                    move.PieceCaptured.IsInPlay = true;
                    // The piece comes off the list of the mover's player, which captured it.
                    move.Piece.Player.CapturedEnemyPieces.Remove(move.PieceCaptured);
                }
                moveHistory.RemoveAt(moveHistory.Count - 1);
                moveRedoList.Add(move);
                PlayerToPlay = move.Piece.Player;
                UpdateStatuses();
                Save();
            }
            SendBoardPositionChangeEvent();
        }

        /// <summary>
        /// The brain of the player to play starts thinking.
        /// </summary>
        public static void Think()
        {
            // Only the side to play thinks, whatever its Intellegence.
            PlayerToPlay.Brain.Think();
        }

        /// <summary>
        /// Resumes the game written to BackupGamePath: its settings, then its moves played again
        /// from a new game. False, with nothing changed, when there is no such file or it doesn't
        /// read as a game.
        /// </summary>
        public static bool LoadBackup()
        {
            StopThinking();
            lock (Sync)
            {
                Dictionary<string, string> settings = new Dictionary<string, string>();
                List<Step> steps = new List<Step>();
                try
                {
                    // A missing file, or a null path, returns false before the lock does anything.
                    if (!File.Exists(BackupGamePath))
                    {
                        return false;
                    }
                    // The moves are checked on Position copies from the start position, so the
                    // board stays untouched until all of them have passed.
                    Position position = Position.Start();
                    foreach (string line in File.ReadAllLines(BackupGamePath))
                    {
                        // Each line is either "key value" or "Move name from to".
                        string[] words = line.Split(' ');
                        if (words[0] != "Move")
                        {
                            // A repeated key makes Add throw, and that reads as no game.
                            settings.Add(words[0], words[1]);
                            continue;
                        }
                        // An unknown square name gives a null square, whose Index throws, and the
                        // catch returns false.
                        Step step = new Step(Board.GetSquare(words[2]).Index, Board.GetSquare(words[3]).Index, (Move.MoveNames)Enum.Parse(typeof(Move.MoveNames), words[1]));
                        if (!position.LegalMoves(step.From).Contains(step))
                        {
                            return false;
                        }
                        position = position.Play(step);
                        steps.Add(step);
                    }
                    // A missing or unreadable setting throws here. All settings are parsed into
                    // locals before any is assigned, so a failure leaves the settings as they
                    // were.
                    int difficultyLevel = int.Parse(settings["DifficultyLevel"]);
                    int maximumSearchDepth = int.Parse(settings["MaximumSearchDepth"]);
                    int clockMaxMoves = int.Parse(settings["ClockMaxMoves"]);
                    TimeSpan clockTime = TimeSpan.Parse(settings["ClockTime"], CultureInfo.InvariantCulture);
                    TimeSpan clockIncrementPerMove = TimeSpan.Parse(settings["ClockIncrementPerMove"], CultureInfo.InvariantCulture);
                    TimeSpan clockFixedTimePerMove = TimeSpan.Parse(settings["ClockFixedTimePerMove"], CultureInfo.InvariantCulture);
                    bool enablePondering = bool.Parse(settings["EnablePondering"]);
                    bool useRandomOpeningMoves = bool.Parse(settings["UseRandomOpeningMoves"]);
                    Player.PlayerIntellegenceNames white = (Player.PlayerIntellegenceNames)Enum.Parse(typeof(Player.PlayerIntellegenceNames), settings["PlayerWhite"]);
                    Player.PlayerIntellegenceNames black = (Player.PlayerIntellegenceNames)Enum.Parse(typeof(Player.PlayerIntellegenceNames), settings["PlayerBlack"]);

                    DifficultyLevel = difficultyLevel;
                    MaximumSearchDepth = maximumSearchDepth;
                    ClockMaxMoves = clockMaxMoves;
                    ClockTime = clockTime;
                    ClockIncrementPerMove = clockIncrementPerMove;
                    ClockFixedTimePerMove = clockFixedTimePerMove;
                    EnablePondering = enablePondering;
                    UseRandomOpeningMoves = useRandomOpeningMoves;
                    PlayerWhite.Intellegence = white;
                    PlayerBlack.Intellegence = black;
                }
                catch (Exception)
                {
                    // not a game
                    return false;
                }
                // New takes Sync again on this same thread, which a C# lock allows. Its
                // StopThinking finds no search, since the one before the lock has already stopped
                // them. New also saves the settings just set.
                New();
                foreach (Step step in steps)
                {
                    // Each replayed move saves the file again and fires BoardPositionChanged once.
                    MakeAMove(step.Name, Board.GetSquare(step.From).Piece, Board.GetSquare(step.To));
                }
                return true;
            }
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// The board now as a Position, with the player's side to play.
        /// </summary>
        internal static Position CurrentPosition(Player player)
        {
            Position position = new Position();
            // The side comes from player.Sign, and Cells are indexed by square index, file + 8 ×
            // rank.
            position.Side = player.Sign;
            foreach (Piece piece in Pieces)
            {
                if (piece.IsInPlay)
                {
                    position.Cells[piece.Square.Index] = piece.Cell;
                }
            }
            // each right needs its king and rook unmoved, the rook still in play
            int[] rooks = { (int)Piece.PieceIdentifierCodes.WhiteKingsRook, (int)Piece.PieceIdentifierCodes.WhiteQueensRook, (int)Piece.PieceIdentifierCodes.BlackKingsRook, (int)Piece.PieceIdentifierCodes.BlackQueensRook };
            // Bit 0 is White king side, bit 1 White queen side, bit 2 Black king side and bit 3
            // Black queen side, in the order of the rooks array. With only White's king's rook
            // moved, Castling is 2 + 4 + 8 = 14.
            for (int right = 0; right < 4; right++)
            {
                Piece king = Pieces[right < 2 ? (int)Piece.PieceIdentifierCodes.WhiteKing : (int)Piece.PieceIdentifierCodes.BlackKing];
                Piece rook = Pieces[rooks[right]];
                if (king.MoveCount == 0 && rook.MoveCount == 0 && rook.IsInPlay)
                {
                    position.Castling |= 1 << right;
                }
            }
            Move last = moveHistory.Last;
            // Only a two-rank pawn push by the other player, made as the last move, sets it. The
            // square lies midway: e2 (12) to e4 (28) gives 20, which is e3.
            if (last != null && last.Piece.Player != player && last.Piece.Name == Piece.PieceNames.Pawn && Math.Abs(last.To.Rank - last.From.Rank) == 2)
            {
                position.EnPassant = (last.From.Index + last.To.Index) / 2;
            }
            return position;
        }

        /// <summary>
        /// Ends both brains' searches without their moves.
        /// </summary>
        internal static void StopThinking()
        {
            PlayerWhite.Brain.Stop();
            PlayerBlack.Brain.Stop();
        }

        #endregion

        #region Private methods

        private static void Reset()
        {
            // Every square is emptied before the pieces reset. After that both statuses are Normal
            // and White is to play.
            for (int index = 0; index < 64; index++)
            {
                Board.GetSquare(index).Piece = null;
            }
            foreach (Piece piece in Pieces)
            {
                piece.Reset();
            }
            moveHistory.Clear();
            moveRedoList.Clear();
            PlayerWhite.CapturedEnemyPieces.Clear();
            PlayerBlack.CapturedEnemyPieces.Clear();
            PlayerWhite.Status = Player.PlayerStatusNames.Normal;
            PlayerBlack.Status = Player.PlayerStatusNames.Normal;
            PlayerToPlay = PlayerWhite;
        }

        private static Player Opponent(Player player)
        {
            return player == PlayerWhite ? PlayerBlack : PlayerWhite;
        }

        /// <summary>
        /// Moves the piece to the square; count is 1 for a move, -1 for one taken back.
        /// </summary>
        private static void Place(Piece piece, Square square, int count)
        {
            // The old square is emptied before the new one is filled. The count of +1 or −1 keeps
            // MoveCount equal to the moves standing, so undoing a king's first move restores its
            // castling rights.
            piece.Square.Piece = null;
            square.Piece = piece;
            piece.Square = square;
            piece.MoveCount += count;
        }

        /// <summary>
        /// The rook's part of a castling, or of its undoing.
        /// </summary>
        private static void MoveRook(Move move, bool back)
        {
            if (move.Name == Move.MoveNames.CastleKingSide || move.Name == Move.MoveNames.CastleQueenSide)
            {
                bool kingSide = move.Name == Move.MoveNames.CastleKingSide;
                // The rank is that of the king's start square. On the king side the rook goes from
                // file 7 to file 5 (h to f), on the queen side from file 0 to file 3 (a to d).
                Square corner = Board.GetSquare(kingSide ? 7 : 0, move.From.Rank);
                Square beside = Board.GetSquare(kingSide ? 5 : 3, move.From.Rank);
                if (back)
                {
                    Place(beside.Piece, corner, -1);
                }
                else
                {
                    Place(corner.Piece, beside, 1);
                }
            }
        }

        private static void UpdateStatuses()
        {
            Position position = CurrentPosition(PlayerToPlay);
            // The side to play gets Position.Status. The other side is only ever InCheck or
            // Normal.
            PlayerToPlay.Status = position.Status();
            Opponent(PlayerToPlay).Status = position.InCheck(-position.Side) ? Player.PlayerStatusNames.InCheck : Player.PlayerStatusNames.Normal;
        }

        /// <summary>
        /// The move in algebraic notation, before it is played and without its promotion or check.
        /// </summary>
        private static string Describe(Move move)
        {
            if (move.Name == Move.MoveNames.CastleKingSide)
            {
                return "O-O";
            }
            if (move.Name == Move.MoveNames.CastleQueenSide)
            {
                return "O-O-O";
            }
            string text = string.Empty;
            if (move.Piece.Name == Piece.PieceNames.Pawn)
            {
                if (move.PieceCaptured != null)
                {
                    // A pawn capture is named by its start file, as in "exd5".
                    text = move.From.Name.Substring(0, 1);
                }
            }
            else
            {
                // another piece of the same kind that can go there: named by file, else rank,
                // else both
                bool other = false;
                bool sameFile = false;
                bool sameRank = false;
                // These are the legal moves of the side about to play, so they are read before the
                // move changes the board.
                foreach (Step step in CurrentPosition(PlayerToPlay).LegalMoves(-1))
                {
                    Square from = Board.GetSquare(step.From);
                    if (step.To == move.To.Index && from != move.From && from.Piece.Name == move.Piece.Name)
                    {
                        other = true;
                        sameFile |= from.File == move.From.File;
                        sameRank |= from.Rank == move.From.Rank;
                    }
                }
                text = "PNBRQK"[(int)move.Piece.Name].ToString();
                if (other)
                {
                    // Rooks on a1 and h1 that can both go to d1 share a rank, so the file is
                    // added: "Rad1". Rooks on a1 and a5 that can both go to a3 share a file, so
                    // the rank is added: "R1a3".
                    text += !sameFile ? move.From.Name.Substring(0, 1) : !sameRank ? move.From.Name.Substring(1) : move.From.Name;
                }
            }
            return text + (move.PieceCaptured != null ? "x" : string.Empty) + move.To.Name;
        }

        /// <summary>
        /// Writes the game to BackupGamePath as text: its settings, then its moves.
        /// </summary>
        private static void Save()
        {
            if (string.IsNullOrEmpty(BackupGamePath))
            {
                return;
            }
            StringBuilder text = new StringBuilder();
            text.AppendLine("DifficultyLevel " + DifficultyLevel);
            text.AppendLine("MaximumSearchDepth " + MaximumSearchDepth);
            text.AppendLine("ClockMaxMoves " + ClockMaxMoves);
            // The "c" format is culture-invariant, which is what LoadBackup's invariant
            // TimeSpan.Parse reads back.
            text.AppendLine("ClockTime " + ClockTime.ToString("c"));
            text.AppendLine("ClockIncrementPerMove " + ClockIncrementPerMove.ToString("c"));
            text.AppendLine("ClockFixedTimePerMove " + ClockFixedTimePerMove.ToString("c"));
            text.AppendLine("EnablePondering " + EnablePondering);
            text.AppendLine("UseRandomOpeningMoves " + UseRandomOpeningMoves);
            text.AppendLine("PlayerWhite " + PlayerWhite.Intellegence);
            text.AppendLine("PlayerBlack " + PlayerBlack.Intellegence);
            // Only the moves played are written. The redo list is not kept in the file, so a
            // resumed game starts with an empty one.
            foreach (Move move in moveHistory)
            {
                text.AppendLine("Move " + move.Name + " " + move.From.Name + " " + move.To.Name);
            }
            File.WriteAllText(BackupGamePath, text.ToString());
        }

        private static void SendBoardPositionChangeEvent()
        {
            // The handler is copied first, so an unsubscribe between the null check and the call
            // cannot leave a null to invoke.
            GameEvent handler = BoardPositionChanged;
            if (handler != null)
            {
                handler();
            }
        }

        #endregion
    }
}
