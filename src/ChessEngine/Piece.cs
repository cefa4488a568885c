namespace ChessEngine.Model
{
    /// <summary>
    /// One of the 32 pieces of the game. The same objects serve every game: a new game puts them
    /// back on their start squares.
    /// </summary>
    public class Piece
    {
        /// <summary>
        /// White's back rank from a1 to h1, then White's pawns on files a to h; Black's likewise.
        /// </summary>
        public enum PieceIdentifierCodes
        {
            WhiteQueensRook, WhiteQueensKnight, WhiteQueensBishop, WhiteQueen, WhiteKing, WhiteKingsBishop, WhiteKingsKnight, WhiteKingsRook,
            WhitePawn1, WhitePawn2, WhitePawn3, WhitePawn4, WhitePawn5, WhitePawn6, WhitePawn7, WhitePawn8,
            BlackQueensRook, BlackQueensKnight, BlackQueensBishop, BlackQueen, BlackKing, BlackKingsBishop, BlackKingsKnight, BlackKingsRook,
            BlackPawn1, BlackPawn2, BlackPawn3, BlackPawn4, BlackPawn5, BlackPawn6, BlackPawn7, BlackPawn8
        }

        public enum PieceNames
        {
            Pawn,
            Knight,
            Bishop,
            Rook,
            Queen,
            King
        }

        private static readonly PieceNames[] BackRank = { PieceNames.Rook, PieceNames.Knight, PieceNames.Bishop, PieceNames.Queen, PieceNames.King, PieceNames.Bishop, PieceNames.Knight, PieceNames.Rook };

        internal Piece(PieceIdentifierCodes identifierCode, Player player)
        {
            IdentifierCode = identifierCode;
            Player = player;
        }

        #region Accessors

        public PieceIdentifierCodes IdentifierCode { get; private set; }

        /// <summary>
        /// What the piece is now: a promoted pawn takes its new name.
        /// </summary>
        public PieceNames Name { get; internal set; }

        public Player Player { get; private set; }

        public bool HasBeenPromoted { get; internal set; }

        public bool IsInPlay { get; internal set; }

        /// <summary>
        /// The square the piece stands on; once captured, the square it was taken on.
        /// </summary>
        internal Square Square { get; set; }

        /// <summary>
        /// Moves the piece has made in this game: an unmoved king or rook may castle.
        /// </summary>
        internal int MoveCount { get; set; }

        /// <summary>
        /// The piece as a cell of a Position.
        /// </summary>
        internal int Cell
        {
            get { return ((int)Name + 1) * Player.Sign; }
        }

        #endregion

        /// <summary>
        /// Back on the start square, unpromoted and in play.
        /// </summary>
        internal void Reset()
        {
            int code = (int)IdentifierCode % ChessConstants.COUNT_PIECES_PER_PLAYER;
            Name = code < 8 ? BackRank[code] : PieceNames.Pawn;
            HasBeenPromoted = false;
            IsInPlay = true;
            MoveCount = 0;
            int rank = code < 8 ? 0 : 1;
            Square = Board.GetSquare(code % 8, Player.Colour == Player.PlayerColour.White ? rank : 7 - rank);
            Square.Piece = this;
        }

        public void GenerateLegalMoves(Moves moves)
        {
            GenerateLegalAndForbidenMoves(moves, null);
        }

        /// <summary>
        /// The piece's legal moves, and its forbidden ones: moves by its own movement that are
        /// illegal only because they would leave its king in check.
        /// </summary>
        public void GenerateLegalAndForbidenMoves(Moves legal, Moves forbiden)
        {
            lock (Game.Sync)
            {
                if (!IsInPlay)
                {
                    return;
                }
                Position position = Game.CurrentPosition(Player);
                foreach (Step step in position.PseudoMoves(Square.Index))
                {
                    Moves moves = position.Play(step).InCheck(position.Side) ? forbiden : legal;
                    if (moves != null)
                    {
                        moves.Add(new Move(step));
                    }
                }
            }
        }
    }
}
