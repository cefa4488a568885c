namespace ChessEngine.Model
{
    /// <summary>
    /// Fixed figures of the game.
    /// </summary>
    public static class ChessConstants
    {
        public const int COUNT_PIECES_PER_PLAYER = 16;
    }
}

// The engine's own piece set-up is done by Piece and Game; this namespace holds nothing.
namespace ChessEngine.Factories
{
}
