namespace ChessEngine.Model
{
    /// <summary>
    /// The 64 squares of the game. Files and ranks count from 0.
    /// </summary>
    public static class Board
    {
        private static readonly Square[] squares = new Square[64];

        static Board()
        {
            for (int index = 0; index < 64; index++)
            {
                squares[index] = new Square(index % 8, index / 8);
            }
        }

        /// <summary>
        /// The square named as "e4", or null for a name that is no square.
        /// </summary>
        public static Square GetSquare(string name)
        {
            if (name == null || name.Length != 2)
            {
                return null;
            }
            return GetSquare(name[0] - 'a', name[1] - '1');
        }

        public static Square GetSquare(int file, int rank)
        {
            return file >= 0 && file < 8 && rank >= 0 && rank < 8 ? squares[file + 8 * rank] : null;
        }

        internal static Square GetSquare(int index)
        {
            return squares[index];
        }

        public static Piece GetPiece(int file, int rank)
        {
            return GetSquare(file, rank).Piece;
        }
    }
}
