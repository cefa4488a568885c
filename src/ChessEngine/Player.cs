using System.Collections.Generic;
using ChessEngine.Model.AI;

namespace ChessEngine.Model
{
    /// <summary>
    /// One side of the game, played by a human or by its brain.
    /// </summary>
    public class Player
    {
        public enum PlayerColour
        {
            White,
            Black
        }

        public enum PlayerIntellegenceNames
        {
            Human,
            Computer
        }

        public enum PlayerStatusNames
        {
            Normal,
            InCheck,
            InCheckMate,
            InStalemate
        }

        internal Player(PlayerColour colour)
        {
            Colour = colour;
            Brain = new Brain(this);
            CapturedEnemyPieces = new List<Piece>();
        }

        #region Accessors

        public PlayerColour Colour { get; private set; }

        public PlayerIntellegenceNames Intellegence { get; set; }

        public PlayerStatusNames Status { get; internal set; }

        public Brain Brain { get; private set; }

        public List<Piece> CapturedEnemyPieces { get; private set; }

        /// <summary>
        /// The side as a Position counts it: 1 White, -1 Black.
        /// </summary>
        internal int Sign
        {
            get { return Colour == PlayerColour.White ? 1 : -1; }
        }

        #endregion
    }
}
