using System;
using System.Diagnostics;
using System.Text;
using ChessEngine.Model;
using UnityEngine;

/// <summary>
/// What Unity would do for the game: builds the scene its scripts look for, runs its frames and
/// passes taps on. Meshes, materials and sounds are blank placeholders.
/// </summary>
public static class Scene
{
    private static readonly string[] PieceTags = { "Pawn", "Rook", "Knight", "Bishop", "Queen", "King" };

    /// <summary>
    /// A new scene: the root with ChessManager, the 64 squares, and a white and a black piece set.
    /// </summary>
    public static ChessManager Build()
    {
        Host.Clear();
        GameObject root = new GameObject("Chess");
        ChessManager manager = root.AddComponent<ChessManager>();
        // as the scene holds it: the frames before StartChess end no resume
        manager.resumed = true;

        GameObject board = new GameObject("Squares");
        board.transform.parent = root.transform;
        SquaresBehaviourScript squares = board.AddComponent<SquaresBehaviourScript>();
        squares.matWhiteSelected = Blank<Material>("WhiteSelected");
        squares.matBlackSelected = Blank<Material>("BlackSelected");
        squares.matWhiteForbiden = Blank<Material>("WhiteForbiden");
        squares.matBlackForbiden = Blank<Material>("BlackForbiden");
        Material[] colours = { Blank<Material>("BlackSquare"), Blank<Material>("WhiteSquare") };
        for (int rank = 0; rank < 8; rank++)
        {
            for (int file = 0; file < 8; file++)
            {
                GameObject square = new GameObject("Square_" + "abcdefgh"[file] + (rank + 1));
                square.transform.parent = board.transform;
                square.transform.position = new Vector3(-7 + 2 * file, 0, -7 + 2 * rank);
                square.AddComponent<SquareBehaviourScript>();
                square.AddComponent<Renderer>().sharedMaterial = colours[(file + rank) % 2];
            }
        }
        AddPieceSet(root, true);
        AddPieceSet(root, false);
        return manager;
    }

    /// <summary>
    /// One side's pieces: PiecesBehaviourScript, an AudioSource and a PiecesFactory with five
    /// mesh sets, and the six prefabs it makes its pieces from.
    /// </summary>
    private static void AddPieceSet(GameObject root, bool white)
    {
        string side = white ? "White" : "Black";
        GameObject set = new GameObject(side + "_Pieces");
        set.transform.parent = root.transform;
        PiecesBehaviourScript behaviour = set.AddComponent<PiecesBehaviourScript>();
        behaviour.matSelected = Blank<Material>(side + "Selected");
        behaviour.matCheck = Blank<Material>(side + "Check");
        behaviour.matCapturable = Blank<Material>(side + "CheckMate");
        behaviour.moveAudio = Blank<AudioClip>("Move");
        behaviour.checkAudio = Blank<AudioClip>("Check");
        set.AddComponent<AudioSource>();

        PiecesFactory factory = set.AddComponent<PiecesFactory>();
        factory.white = white;
        factory.material = new Material[] { Blank<Material>(side) };
        GameObject[] prefabs = new GameObject[PieceTags.Length];
        for (int i = 0; i < PieceTags.Length; i++)
        {
            prefabs[i] = Host.Prefab(side + "_" + PieceTags[i]);
            prefabs[i].tag = PieceTags[i];
            prefabs[i].AddComponent<MeshFilter>();
            prefabs[i].AddComponent<Renderer>().sharedMaterials = factory.material;
            prefabs[i].AddComponent<PieceBehaviourScript>();
            prefabs[i].AddComponent<BoxCollider>();
            prefabs[i].AddComponent<CapsuleCollider>();
        }
        factory.piecePrefabs = new PiecesFactory.PiecePrefabs { pawn = prefabs[0], rook = prefabs[1], knight = prefabs[2], bishop = prefabs[3], queen = prefabs[4], king = prefabs[5] };
        factory.meshs = new PiecesFactory.PieceMeshs[5];
        for (int id = 0; id < factory.meshs.Length; id++)
        {
            factory.meshs[id] = new PiecesFactory.PieceMeshs
            {
                pawn = Blank<Mesh>("Pawn" + id),
                rook = Blank<Mesh>("Rook" + id),
                knight = Blank<Mesh>("Knight" + id),
                bishop = Blank<Mesh>("Bishop" + id),
                queen = Blank<Mesh>("Queen" + id),
                king = Blank<Mesh>("King" + id),
                materials = new Material[] { Blank<Material>(side + id) }
            };
        }
    }

    private static T Blank<T>(string name) where T : UnityEngine.Object, new()
    {
        return new T { name = name };
    }

    /// <summary>
    /// A tap on the named square: the piece standing there gets it, as a ray from the camera hits
    /// the piece first; else the square does.
    /// </summary>
    public static void Tap(ChessManager manager, string name)
    {
        GameObject square;
        if (manager.Squares == null || !manager.Squares.TryGetValue(name, out square))
        {
            return;
        }
        foreach (PieceBehaviourScript piece in manager.GetComponentsInChildren<PieceBehaviourScript>())
        {
            if (piece.transform.position == square.transform.position)
            {
                piece.OnTouch();
                return;
            }
        }
        square.GetComponent<SquareBehaviourScript>().OnTouch();
    }

    /// <summary>
    /// Still: the replay of a resumed game has ended, every piece object stands where the engine
    /// has it, the captured ones aside, and a human is to play or the game is over.
    /// </summary>
    public static bool IsStill(ChessManager manager)
    {
        if (manager.Pieces == null || !manager.resumed)
        {
            return false;
        }
        for (int file = 0; file < 8; file++)
        {
            for (int rank = 0; rank < 8; rank++)
            {
                Piece piece = Board.GetPiece(file, rank);
                if (piece != null && manager.Pieces[piece.IdentifierCode].transform.position != manager.Squares[Board.GetSquare(file, rank).Name].transform.position)
                {
                    return false;
                }
            }
        }
        foreach (GameObject piece in manager.Pieces.Values)
        {
            if (!piece.GetComponent<PieceBehaviourScript>().Piece.IsInPlay && Math.Abs(piece.transform.position.x) < 8)
            {
                return false;
            }
        }
        Player player = Game.PlayerToPlay;
        return !player.Brain.IsThinking && (player.Intellegence == Player.PlayerIntellegenceNames.Human || player.Status == Player.PlayerStatusNames.InCheckMate || player.Status == Player.PlayerStatusNames.InStalemate);
    }

    /// <summary>
    /// Runs frames until the board has been still for two frames running (a landing is handled
    /// in the frame after it), or the seconds are over; false then.
    /// </summary>
    public static bool RunUntilStill(ChessManager manager, double seconds)
    {
        Stopwatch clock = Stopwatch.StartNew();
        int stillFrames = 0;
        while (stillFrames < 2)
        {
            if (clock.Elapsed.TotalSeconds > seconds)
            {
                return false;
            }
            Host.Frame();
            System.Threading.Thread.Sleep(1);
            stillFrames = IsStill(manager) ? stillFrames + 1 : 0;
        }
        return true;
    }

    /// <summary>
    /// The board as text, rank 8 on top: pieces by side (White in capitals) and tag, then a mark:
    /// * a highlighted square, x a forbidden one, + a king in check, # a king checkmated,
    /// ^ the selected piece. Then the pieces set aside.
    /// </summary>
    public static string Print(ChessManager manager)
    {
        StringBuilder text = new StringBuilder();
        PieceBehaviourScript[] pieces = manager.GetComponentsInChildren<PieceBehaviourScript>();
        StringBuilder aside = new StringBuilder();
        foreach (PieceBehaviourScript piece in pieces)
        {
            if (Math.Abs(piece.transform.position.x) > 8)
            {
                aside.Append(" " + Letter(piece) + (piece.GetComponent<Renderer>().enabled ? string.Empty : "(hidden)"));
            }
        }
        for (int rank = 7; rank >= 0; rank--)
        {
            text.Append(rank + 1).Append(' ');
            for (int file = 0; file < 8; file++)
            {
                GameObject square = manager.Squares[Board.GetSquare(file, rank).Name];
                SquareBehaviourScript behaviour = square.GetComponent<SquareBehaviourScript>();
                char letter = '.';
                char mark = behaviour.Forbiden ? 'x' : behaviour.Selected ? '*' : ' ';
                foreach (PieceBehaviourScript piece in pieces)
                {
                    if (piece.transform.position == square.transform.position)
                    {
                        letter = Letter(piece);
                        mark = piece.InCheckMate ? '#' : piece.InCheck ? '+' : piece.Selected ? '^' : mark;
                    }
                }
                text.Append(letter).Append(mark);
            }
            text.AppendLine();
        }
        text.AppendLine("  a b c d e f g h");
        text.AppendLine("aside:" + aside);
        return text.ToString();
    }

    private static char Letter(PieceBehaviourScript piece)
    {
        char letter = piece.tag == "Knight" ? 'N' : piece.tag[0];
        return piece.gameObject.name.StartsWith("White") ? letter : char.ToLower(letter);
    }
}
