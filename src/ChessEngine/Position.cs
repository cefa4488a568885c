using System;
using System.Collections.Generic;

namespace ChessEngine.Model
{
    /// <summary>
    /// One move on a Position: from and to square numbers and the kind of move.
    /// </summary>
    internal struct Step
    {
        public int From;
        public int To;
        public Move.MoveNames Name;

        public Step(int from, int to, Move.MoveNames name)
        {
            From = from;
            To = to;
            Name = name;
        }
    }

    /// <summary>
    /// The board as numbers, which the rules and the computer's search play on without touching
    /// the game's pieces and squares. Squares are numbered file + 8 * rank from a1 = 0; a cell
    /// holds the piece's kind (Piece.PieceNames + 1), positive for White, negative for Black and 0
    /// when empty.
    /// </summary>
    internal class Position
    {
        #region Constants

        public const int Pawn = 1;
        public const int Knight = 2;
        public const int Bishop = 3;
        public const int Rook = 4;
        public const int Queen = 5;
        public const int King = 6;

        /// <summary>
        /// The kinds the four promotion moves give, in the order of Move.MoveNames.
        /// </summary>
        public static readonly int[] PromotionKinds = { Queen, Rook, Bishop, Knight };

        private static readonly int[,] KnightJumps = { { 1, 2 }, { 2, 1 }, { 2, -1 }, { 1, -2 }, { -1, -2 }, { -2, -1 }, { -2, 1 }, { -1, 2 } };
        /// <summary>
        /// The rook's four directions, then the bishop's four.
        /// </summary>
        private static readonly int[,] Lines = { { 1, 0 }, { -1, 0 }, { 0, 1 }, { 0, -1 }, { 1, 1 }, { 1, -1 }, { -1, 1 }, { -1, -1 } };

        #endregion

        #region Attributes

        public int[] Cells = new int[64];
        /// <summary>
        /// 1 when White is to play, -1 for Black.
        /// </summary>
        public int Side = 1;
        /// <summary>
        /// Castling still allowed, one bit each: 1 White king side, 2 White queen side, 4 Black
        /// king side, 8 Black queen side.
        /// </summary>
        public int Castling;
        /// <summary>
        /// The square a pawn has just passed over with a double step, or -1.
        /// </summary>
        public int EnPassant = -1;

        #endregion

        /// <summary>
        /// The position a game starts from.
        /// </summary>
        public static Position Start()
        {
            Position position = new Position();
            int[] backRank = { Rook, Knight, Bishop, Queen, King, Bishop, Knight, Rook };
            for (int file = 0; file < 8; file++)
            {
                position.Cells[file] = backRank[file];
                position.Cells[8 + file] = Pawn;
                position.Cells[48 + file] = -Pawn;
                position.Cells[56 + file] = -backRank[file];
            }
            position.Castling = 15;
            return position;
        }

        #region Moves

        /// <summary>
        /// The moves of the side to play by its pieces' own movement, from one square (or from
        /// all when square is -1). Some may leave the king in check.
        /// </summary>
        public List<Step> PseudoMoves(int square)
        {
            List<Step> steps = new List<Step>();
            for (int from = 0; from < 64; from++)
            {
                if ((square < 0 || square == from) && Cells[from] * Side > 0)
                {
                    AddMoves(from, steps);
                }
            }
            return steps;
        }

        /// <summary>
        /// The moves that don't leave the king of the side to play in check.
        /// </summary>
        public List<Step> LegalMoves(int square)
        {
            return PseudoMoves(square).FindAll(step => !Play(step).InCheck(Side));
        }

        private void AddMoves(int from, List<Step> steps)
        {
            int file = from % 8;
            switch (Math.Abs(Cells[from]))
            {
                case Pawn:
                    int ahead = from + 8 * Side;
                    if (Cells[ahead] == 0)
                    {
                        AddPawnMoves(from, ahead, steps);
                        if (from / 8 == (Side > 0 ? 1 : 6) && Cells[ahead + 8 * Side] == 0)
                        {
                            steps.Add(new Step(from, ahead + 8 * Side, Move.MoveNames.Standard));
                        }
                    }
                    for (int side = -1; side <= 1; side += 2)
                    {
                        if (file + side >= 0 && file + side < 8)
                        {
                            if (Cells[ahead + side] * Side < 0)
                            {
                                AddPawnMoves(from, ahead + side, steps);
                            }
                            else if (ahead + side == EnPassant)
                            {
                                steps.Add(new Step(from, ahead + side, Move.MoveNames.EnPassent));
                            }
                        }
                    }
                    break;
                case Knight:
                    AddRays(from, KnightJumps, 0, 8, false, steps);
                    break;
                case Bishop:
                    AddRays(from, Lines, 4, 8, true, steps);
                    break;
                case Rook:
                    AddRays(from, Lines, 0, 4, true, steps);
                    break;
                case Queen:
                    AddRays(from, Lines, 0, 8, true, steps);
                    break;
                case King:
                    AddRays(from, Lines, 0, 8, false, steps);
                    // castling: not out of, nor through check; the king's landing square is left
                    // to the legality test
                    int home = Side > 0 ? 4 : 60;
                    int rights = Side > 0 ? Castling & 3 : Castling >> 2;
                    if (from == home && rights != 0 && !Attacked(home, -Side))
                    {
                        if ((rights & 1) != 0 && Cells[home + 1] == 0 && Cells[home + 2] == 0 && !Attacked(home + 1, -Side))
                        {
                            steps.Add(new Step(from, home + 2, Move.MoveNames.CastleKingSide));
                        }
                        if ((rights & 2) != 0 && Cells[home - 1] == 0 && Cells[home - 2] == 0 && Cells[home - 3] == 0 && !Attacked(home - 1, -Side))
                        {
                            steps.Add(new Step(from, home - 2, Move.MoveNames.CastleQueenSide));
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// A pawn's move; on the last rank the four promotions, queen first.
        /// </summary>
        private void AddPawnMoves(int from, int to, List<Step> steps)
        {
            if (to / 8 == 0 || to / 8 == 7)
            {
                for (Move.MoveNames name = Move.MoveNames.PawnPromotionQueen; name <= Move.MoveNames.PawnPromotionKnight; name++)
                {
                    steps.Add(new Step(from, to, name));
                }
            }
            else
            {
                steps.Add(new Step(from, to, Move.MoveNames.Standard));
            }
        }

        /// <summary>
        /// Steps in the given directions, one square each or sliding until blocked; an enemy
        /// piece is taken and ends the line.
        /// </summary>
        private void AddRays(int from, int[,] directions, int first, int last, bool slide, List<Step> steps)
        {
            for (int d = first; d < last; d++)
            {
                int file = from % 8 + directions[d, 0];
                int rank = from / 8 + directions[d, 1];
                for (; file >= 0 && file < 8 && rank >= 0 && rank < 8; file += directions[d, 0], rank += directions[d, 1])
                {
                    int to = file + 8 * rank;
                    if (Cells[to] * Side > 0)
                    {
                        break;
                    }
                    steps.Add(new Step(from, to, Move.MoveNames.Standard));
                    if (Cells[to] != 0 || !slide)
                    {
                        break;
                    }
                }
            }
        }

        #endregion

        #region Play and check

        /// <summary>
        /// The position after the step; this one stays as it is.
        /// </summary>
        public Position Play(Step step)
        {
            Position next = (Position)MemberwiseClone();
            next.Cells = (int[])Cells.Clone();
            int piece = Cells[step.From];
            next.Cells[step.From] = 0;
            next.Cells[step.To] = step.Name >= Move.MoveNames.PawnPromotionQueen ? Side * PromotionKinds[step.Name - Move.MoveNames.PawnPromotionQueen] : piece;
            if (step.Name == Move.MoveNames.EnPassent)
            {
                next.Cells[step.To - 8 * Side] = 0;
            }
            else if (step.Name == Move.MoveNames.CastleKingSide)
            {
                next.Cells[step.From + 3] = 0;
                next.Cells[step.From + 1] = Side * Rook;
            }
            else if (step.Name == Move.MoveNames.CastleQueenSide)
            {
                next.Cells[step.From - 4] = 0;
                next.Cells[step.From - 1] = Side * Rook;
            }
            next.EnPassant = Math.Abs(piece) == Pawn && Math.Abs(step.To - step.From) == 16 ? (step.From + step.To) / 2 : -1;
            next.Castling &= CastlingKept(step.From) & CastlingKept(step.To);
            next.Side = -Side;
            return next;
        }

        /// <summary>
        /// The castling rights that survive a move from or to the square: a king or rook that
        /// moves, or a rook taken, ends its own.
        /// </summary>
        private static int CastlingKept(int square)
        {
            switch (square)
            {
                case 0: return ~2;
                case 4: return ~3;
                case 7: return ~1;
                case 56: return ~8;
                case 60: return ~12;
                case 63: return ~4;
                default: return ~0;
            }
        }

        /// <summary>
        /// Whether a piece of the side by (1 White, -1 Black) attacks the square.
        /// </summary>
        public bool Attacked(int square, int by)
        {
            int file = square % 8;
            int rank = square / 8;
            int pawnRank = rank - by;
            for (int side = -1; side <= 1 && pawnRank >= 0 && pawnRank < 8; side += 2)
            {
                if (file + side >= 0 && file + side < 8 && Cells[file + side + 8 * pawnRank] == by * Pawn)
                {
                    return true;
                }
            }
            for (int d = 0; d < 8; d++)
            {
                int f = file + KnightJumps[d, 0];
                int r = rank + KnightJumps[d, 1];
                if (f >= 0 && f < 8 && r >= 0 && r < 8 && Cells[f + 8 * r] == by * Knight)
                {
                    return true;
                }
                int slider = d < 4 ? Rook : Bishop;
                for (f = file + Lines[d, 0], r = rank + Lines[d, 1]; f >= 0 && f < 8 && r >= 0 && r < 8; f += Lines[d, 0], r += Lines[d, 1])
                {
                    int piece = Cells[f + 8 * r];
                    if (piece != 0)
                    {
                        if (piece == by * slider || piece == by * Queen || (piece == by * King && f == file + Lines[d, 0] && r == rank + Lines[d, 1]))
                        {
                            return true;
                        }
                        break;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Whether the king of the side (1 White, -1 Black) is attacked.
        /// </summary>
        public bool InCheck(int side)
        {
            int king = Array.IndexOf(Cells, side * King);
            return king >= 0 && Attacked(king, -side);
        }

        /// <summary>
        /// The status of the side to play.
        /// </summary>
        public Player.PlayerStatusNames Status()
        {
            bool check = InCheck(Side);
            if (LegalMoves(-1).Count > 0)
            {
                return check ? Player.PlayerStatusNames.InCheck : Player.PlayerStatusNames.Normal;
            }
            return check ? Player.PlayerStatusNames.InCheckMate : Player.PlayerStatusNames.InStalemate;
        }

        #endregion
    }
}
