using System.Collections.Generic;

namespace ChessEngine.Model
{
    /// <summary>
    /// A move of a piece, with what it captured and the state it left both players in.
    /// </summary>
    public class Move
    {
        public enum MoveNames
        {
            Standard,
            CastleKingSide,
            CastleQueenSide,
            EnPassent,
            PawnPromotionQueen,
            PawnPromotionRook,
            PawnPromotionBishop,
            PawnPromotionKnight
        }

        /// <summary>
        /// The move of a Position's step on the game's own squares and pieces.
        /// </summary>
        internal Move(Step step)
        {
            From = Board.GetSquare(step.From);
            To = Board.GetSquare(step.To);
            Piece = From.Piece;
            Name = step.Name;
            PieceCaptured = Name == MoveNames.EnPassent ? Board.GetSquare(To.File, From.Rank).Piece : To.Piece;
        }

        #region Accessors

        public Square From { get; private set; }

        public Square To { get; private set; }

        public Piece Piece { get; private set; }

        /// <summary>
        /// The piece taken, for en passant the pawn passed; null when none.
        /// </summary>
        public Piece PieceCaptured { get; private set; }

        public MoveNames Name { get; private set; }

        /// <summary>
        /// The move in algebraic notation, as "Nxf3+" or "O-O", once played.
        /// </summary>
        public string Description { get; internal set; }

        /// <summary>
        /// The status of the player who moved, after the move.
        /// </summary>
        public Player.PlayerStatusNames Status { get; internal set; }

        /// <summary>
        /// The status of the other player, after the move.
        /// </summary>
        public Player.PlayerStatusNames EnemyStatus { get; internal set; }

        #endregion

        public bool IsPromotion()
        {
            return Name >= MoveNames.PawnPromotionQueen;
        }
    }

    /// <summary>
    /// A list of moves.
    /// </summary>
    public class Moves : List<Move>
    {
        /// <summary>
        /// The last move, or null when there is none.
        /// </summary>
        public Move Last
        {
            get { return Count > 0 ? this[Count - 1] : null; }
        }
    }
}
