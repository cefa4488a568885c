using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace ChessEngine.Model.AI
{
    /// <summary>
    /// The computer player of one side: an iterative deepening alpha-beta search on a thread of
    /// its own, which plays its move through Game.MakeAMove.
    /// </summary>
    public class Brain
    {
        #region Constants

        private const int Infinity = 1000000;
        private const int Mate = 100000;
        /// <summary>
        /// The moves at the start of a game in which UseRandomOpeningMoves applies.
        /// </summary>
        private const int OpeningMoves = 10;
        /// <summary>
        /// Piece values by Position kind.
        /// </summary>
        private static readonly int[] Values = { 0, 100, 320, 330, 500, 900, 0 };
        private static readonly Random Random = new Random();

        #endregion

        #region Delegates and events

        public delegate void BrainEvent();

        /// <summary>
        /// Fired whenever the best move found so far changes.
        /// </summary>
        public event BrainEvent MoveConsideredEvent;

        /// <summary>
        /// Fired when a search starts.
        /// </summary>
        public event BrainEvent ThinkingBeginningEvent;

        #endregion

        #region Attributes

        private readonly Player player;
        private Thread thread;
        private volatile bool thinking;
        /// <summary>
        /// Ends the search without its move.
        /// </summary>
        private volatile bool cancel;
        /// <summary>
        /// Ends the search and plays the best move found so far.
        /// </summary>
        private volatile bool force;
        private bool aborted;
        private Stopwatch clock;
        private double timeLimit;

        #endregion

        internal Brain(Player player)
        {
            this.player = player;
        }

        /// <summary>
        /// True from the start of a search until its move has been played.
        /// </summary>
        public bool IsThinking
        {
            get { return thinking; }
        }

        /// <summary>
        /// While thinking, stops now and plays the best move found so far.
        /// </summary>
        public void ForceImmediateMove()
        {
            if (thinking)
            {
                force = true;
            }
        }

        /// <summary>
        /// Starts a search for the player's move, unless one is under way or there is no legal
        /// move. The time for it is ClockFixedTimePerMove when set, else ClockTime / ClockMaxMoves
        /// + ClockIncrementPerMove.
        /// </summary>
        internal void Think()
        {
            if (thinking)
            {
                return;
            }
            Position position;
            List<Step> moves;
            bool randomly;
            lock (Game.Sync)
            {
                position = Game.CurrentPosition(player);
                moves = position.LegalMoves(-1);
                randomly = Game.UseRandomOpeningMoves && Game.MoveHistory.Count < OpeningMoves;
            }
            if (moves.Count == 0)
            {
                return;
            }
            timeLimit = Game.ClockFixedTimePerMove > TimeSpan.Zero ? Game.ClockFixedTimePerMove.TotalMilliseconds : Game.ClockTime.TotalMilliseconds / Game.ClockMaxMoves + Game.ClockIncrementPerMove.TotalMilliseconds;
            int depth = Game.MaximumSearchDepth;
            cancel = false;
            force = false;
            thinking = true;
            if (ThinkingBeginningEvent != null)
            {
                ThinkingBeginningEvent();
            }
            clock = Stopwatch.StartNew();
            thread = new Thread(() => Search(position, moves, depth, randomly));
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Ends a search under way without playing its move.
        /// </summary>
        internal void Stop()
        {
            if (thinking)
            {
                cancel = true;
                if (Thread.CurrentThread != thread)
                {
                    thread.Join();
                }
                thinking = false;
            }
        }

        #region Search

        /// <summary>
        /// Searches one ply deeper at a time until the depth or the time is reached, then plays
        /// the best move of the deepest search finished (the first legal move when none has).
        /// With randomly set, one of the moves that share the best score is taken at random.
        /// </summary>
        private void Search(Position position, List<Step> moves, int maximumDepth, bool randomly)
        {
            Step best = moves[0];
            aborted = false;
            for (int depth = 1; depth <= maximumDepth; depth++)
            {
                moves.Remove(best);
                moves.Insert(0, best);
                int alpha = -Infinity;
                List<Step> bestMoves = new List<Step>();
                foreach (Step step in moves)
                {
                    // with randomly set, the window keeps the exact score of moves as good as the
                    // best so far
                    int score = -AlphaBeta(position.Play(step), depth - 1, -Infinity, (randomly ? 1 : 0) - alpha, 1);
                    if (aborted)
                    {
                        break;
                    }
                    if (score > alpha)
                    {
                        alpha = score;
                        bestMoves.Clear();
                    }
                    if (score == alpha)
                    {
                        bestMoves.Add(step);
                    }
                }
                if (aborted)
                {
                    break;
                }
                Step chosen = randomly ? bestMoves[Random.Next(bestMoves.Count)] : bestMoves[0];
                if (!chosen.Equals(best))
                {
                    best = chosen;
                    if (MoveConsideredEvent != null)
                    {
                        MoveConsideredEvent();
                    }
                }
                if (Math.Abs(alpha) > Mate - 1000)
                {
                    // a mate is found: no deeper search finds a shorter one
                    break;
                }
            }
            lock (Game.Sync)
            {
                if (!cancel)
                {
                    Game.MakeAMove(best.Name, Board.GetSquare(best.From).Piece, Board.GetSquare(best.To));
                }
                thinking = false;
            }
        }

        /// <summary>
        /// The score of the position for its side to play, between alpha and beta.
        /// </summary>
        private int AlphaBeta(Position position, int depth, int alpha, int beta, int ply)
        {
            if (cancel || force || clock.Elapsed.TotalMilliseconds > timeLimit)
            {
                aborted = true;
                return 0;
            }
            bool check = position.InCheck(position.Side);
            if (depth <= 0 && !check)
            {
                return Evaluate(position);
            }
            List<Step> steps = position.PseudoMoves(-1);
            // captures of the most valuable pieces first
            steps.Sort((a, b) => Math.Abs(position.Cells[b.To]) - Math.Abs(position.Cells[a.To]));
            bool legal = false;
            foreach (Step step in steps)
            {
                Position next = position.Play(step);
                if (next.InCheck(position.Side))
                {
                    continue;
                }
                legal = true;
                if (depth <= 0)
                {
                    // at the horizon in check: only whether it is mate matters
                    break;
                }
                int score = -AlphaBeta(next, depth - 1, -beta, -alpha, ply + 1);
                if (aborted)
                {
                    return 0;
                }
                if (score >= beta)
                {
                    return beta;
                }
                if (score > alpha)
                {
                    alpha = score;
                }
            }
            if (!legal)
            {
                return check ? ply - Mate : 0;
            }
            return depth <= 0 ? Evaluate(position) : alpha;
        }

        /// <summary>
        /// Material, with a small bonus for knights, bishops and pawns near the centre and for
        /// pawns going forward, for the side to play.
        /// </summary>
        private static int Evaluate(Position position)
        {
            int score = 0;
            for (int square = 0; square < 64; square++)
            {
                int cell = position.Cells[square];
                if (cell != 0)
                {
                    int kind = Math.Abs(cell);
                    int rank = square / 8;
                    int bonus = kind <= Position.Bishop ? 14 - Math.Abs(2 * (square % 8) - 7) - Math.Abs(2 * rank - 7) : 0;
                    if (kind == Position.Pawn)
                    {
                        bonus += 4 * (cell > 0 ? rank - 1 : 6 - rank);
                    }
                    score += Math.Sign(cell) * (Values[kind] + bonus);
                }
            }
            return score * position.Side;
        }

        #endregion
    }
}
