// Stand-in for the C# port of the Stockfish engine, not that port: a small bridge that starts
// Debian's stockfish program and speaks its UCI text protocol, with only the members that
// ChessManager calls. The statics hold one running program at a time.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace StockFish
{
    /// <summary>
    /// The running stockfish program. A new engine ends the program an earlier one started.
    /// </summary>
    public class Engine : IDisposable
    {
        private static readonly object Sync = new object();
        private static Engine current;
        private readonly Process process;

        public static ThreadPool Threads { get; private set; }

        public static OptionsMap Options { get; } = new OptionsMap();

        public Engine()
        {
            Thread thread = new Thread();
            lock (Sync)
            {
                if (current != null)
                {
                    current.Dispose();
                }
                try
                {
                    string program = File.Exists("/usr/games/stockfish") ? "/usr/games/stockfish" : "stockfish";
                    process = Process.Start(new ProcessStartInfo(program) { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false });
                    new System.Threading.Thread(() => Read(process, thread)) { IsBackground = true }.Start();
                }
                catch (Exception)
                {
                    // no program: the game falls back to its own brain
                    thread.exit = true;
                }
                current = this;
                Threads = new ThreadPool { thread };
            }
        }

        /// <summary>
        /// Reads the program's answers until it ends; each "bestmove" line is handed to Search.
        /// </summary>
        private static void Read(Process process, Thread thread)
        {
            try
            {
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    if (line.StartsWith("bestmove "))
                    {
                        Search.BestMove = line.Split(' ')[1];
                        Search.SendBoardPositionChangeEvent();
                    }
                }
            }
            catch (IOException)
            {
            }
            thread.exit = true;
        }

        /// <summary>
        /// Sends a command to the running program; nothing happens once it has ended.
        /// </summary>
        internal static void Send(string command)
        {
            lock (Sync)
            {
                try
                {
                    if (current != null && current.process != null && !current.process.HasExited)
                    {
                        current.process.StandardInput.WriteLine(command);
                        current.process.StandardInput.Flush();
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        public void Dispose()
        {
            try
            {
                if (process != null && !process.HasExited)
                {
                    process.Kill();
                }
            }
            catch (InvalidOperationException)
            {
            }
        }
    }

    /// <summary>
    /// The engine's threads: one, which reads the program's answers.
    /// </summary>
    public class ThreadPool : List<Thread>
    {
        public Thread main()
        {
            return this[0];
        }
    }

    public class Thread
    {
        /// <summary>
        /// True once the program has ended or could not start.
        /// </summary>
        public volatile bool exit;

        /// <summary>
        /// Wakes the search: when Search.Signals.stop is set the program is told to stop, and it
        /// answers at once with its best move.
        /// </summary>
        public void notify_one()
        {
            if (Search.Signals.stop)
            {
                Engine.Send("stop");
            }
        }
    }

    public class OptionsMap
    {
        /// <summary>
        /// Any option name: the program itself says which it knows.
        /// </summary>
        public Option this[string name]
        {
            get { return new Option(name); }
        }
    }

    public class Option
    {
        private readonly string name;

        public Option(string name)
        {
            this.name = name;
        }

        public void setCurrentValue(string value)
        {
            Engine.Send("setoption name " + name + " value " + value);
        }
    }

    /// <summary>
    /// The position a search starts from, as FEN.
    /// </summary>
    public class Position
    {
        public readonly string Fen;

        public Position(string fen, int chess960, Thread thread)
        {
            Fen = fen;
        }
    }

    public static class Misc
    {
        /// <summary>
        /// The words of a command, the first on top.
        /// </summary>
        public static Stack<string> CreateStack(string input)
        {
            string[] words = input.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Array.Reverse(words);
            return new Stack<string>(words);
        }
    }

    public static class Uci
    {
        /// <summary>
        /// "startpos moves e2e4 ..." or "fen ...": sent as the program's position.
        /// </summary>
        public static void position(Position pos, Stack<string> stack)
        {
            Engine.Send("position " + string.Join(" ", stack));
        }

        /// <summary>
        /// "movetime N depth D": starts the program's search.
        /// </summary>
        public static void go(Position pos, Stack<string> stack)
        {
            Search.Signals.stop = false;
            Search.SendThinkingBeginningEvent();
            Engine.Send("go " + string.Join(" ", stack));
        }
    }

    public static class Search
    {
        public class SignalsState
        {
            public volatile bool stop;
        }

        public delegate void GameEvent();

        /// <summary>
        /// Fired when the program has answered with its best move.
        /// </summary>
        public static event GameEvent BoardPositionChanged;

        public static event GameEvent ThinkingBeginningEvent;

        /// <summary>
        /// The program's last best move, as "e2e4" or "e7e8q".
        /// </summary>
        public static string BestMove;

        public static readonly SignalsState Signals = new SignalsState();

        internal static void SendBoardPositionChangeEvent()
        {
            GameEvent handler = BoardPositionChanged;
            if (handler != null)
            {
                handler();
            }
        }

        internal static void SendThinkingBeginningEvent()
        {
            GameEvent handler = ThinkingBeginningEvent;
            if (handler != null)
            {
                handler();
            }
        }
    }
}
