namespace ChessEngine.Model
{
    /// <summary>
    /// One square of the board and the piece on it.
    /// </summary>
    public class Square
    {
        internal Square(int file, int rank)
        {
            File = file;
            Rank = rank;
            Index = file + 8 * rank;
            Name = "abcdefgh"[file] + (rank + 1).ToString();
            Colour = (file + rank) % 2 == 0 ? Player.PlayerColour.Black : Player.PlayerColour.White;
        }

        #region Accessors

        /// <summary>
        /// As "e4".
        /// </summary>
        public string Name { get; private set; }

        public Piece Piece { get; internal set; }

        /// <summary>
        /// a1 is black, h1 white.
        /// </summary>
        public Player.PlayerColour Colour { get; private set; }

        internal int File { get; private set; }

        internal int Rank { get; private set; }

        /// <summary>
        /// The square's number in a Position: file + 8 * rank.
        /// </summary>
        internal int Index { get; private set; }

        #endregion
    }
}
