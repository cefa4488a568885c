/*
 * Represents one board square: it keeps a base material, shows a selected or forbidden highlight
 * in a white or black variant chosen by the model square's colour, and records the piece object
 * standing on it. A touch on a selected square plays the selected piece's move to this square and
 * sends it online; otherwise the touch passes to the square's piece. The highlight materials come
 * from the parent SquaresBehaviourScript, so each square must sit under one.
 */
using UnityEngine;

public class SquareBehaviourScript : MonoBehaviour
{
    private Renderer renderer;
    private Material mat;
    private SquaresBehaviourScript parent;
    private bool selected;
    private bool forbiden;
    private GameObject piece;
    /// <summary>
    /// Must be set before any highlight is shown, since the highlight variant is chosen from its
    /// colour.
    /// </summary>
    private ChessEngine.Model.Square square;

    void Start()
    {
        parent = GetComponentInParent<SquaresBehaviourScript>();
        renderer = GetComponent<Renderer>();
        // Reading renderer.material gives this square its own material instance, which is kept as
        // the base.
        mat = renderer.material;       
    }

    void Update()
    {
    }

    /// <summary>
    /// Makes material the new base, then reapplies the highlights; the forbidden highlight goes on
    /// last, so it wins when both are set.
    /// </summary>
    public void SetMaterial(Material material)
    {
        renderer.sharedMaterial = material;
        mat = renderer.sharedMaterial;
        if (selected)
        {
            if (square.Colour == ChessEngine.Model.Player.PlayerColour.White)
            {
                renderer.material = parent.matWhiteSelected;
            }
            else
            {
                renderer.material = parent.matBlackSelected;
            }
        }
        if (forbiden)
        {
            if (square.Colour == ChessEngine.Model.Player.PlayerColour.White)
            {
                renderer.material = parent.matWhiteForbiden;
            }
            else
            {
                renderer.material = parent.matBlackForbiden;
            }
        }
    }

    public void OnTouch()
    {
        // Selected means this square is a target of the currently selected piece.
        if (selected)
        {
            GameObject selectedPiece = parent.GetComponentInParent<ChessManager>().getSelectedPiece();
            if (selectedPiece != null)
            {

                foreach (ChessEngine.Model.Move m in selectedPiece.GetComponent<PieceBehaviourScript>().PossibleMoves)
                {
                    // The first move ending here is played; the online message is one operation
                    // byte followed by the UTF-8 bytes of the from and to square names.
                    if (m.To == square)
                    {
                        ChessEngine.Model.Game.MakeAMove(m.Name, m.Piece, m.To);
                        
                        selectedPiece.GetComponent<PieceBehaviourScript>().Selected = false;
                        selectedPiece.GetComponent<PieceBehaviourScript>().HidePossibleMoves();

                        if (ChessManager.Multiplayer && ChessManager.Connected)
                        {
                            byte[] msg = System.Text.Encoding.UTF8.GetBytes(m.From.Name + m.To.Name);
                            byte[] msgFinal = new byte[msg.Length + 1];
                            msgFinal[0] = (byte)MultiplayerOperations.MoveToText;
                            System.Array.Copy(msg, 0, msgFinal, 1, msg.Length);

                            GooglePlayGames.PlayGamesPlatform.Instance.RealTime.SendMessageToAll(true, msgFinal); 
                        }

                        break;
                    }
                }
            }
        }
        else if (piece != null)
        {
            // Hands the touch to the standing piece, so selection works whether the square or the
            // piece was hit.
            piece.GetComponent<PieceBehaviourScript>().OnTouch();
        }
    }

    public bool Selected
    {
        get
        {
            return selected;
        }
        set
        {
            if (selected != value)
            {
                selected = value;
                if (value)
                {
                    if(	square.Colour==ChessEngine.Model.Player.PlayerColour.White)
                    {
                        renderer.material = parent.matWhiteSelected;
                    }
                    else
                    {
                        renderer.material = parent.matBlackSelected;
                    }
                }
                else
                {
                    // Clearing either highlight restores the base material, with the other
                    // highlight on top while it is still set.
                    SetMaterial(mat);
                }
            }
        }
    }

    public bool Forbiden
    {
        get
        {
            return forbiden;
        }
        set
        {
            if (forbiden != value)
            {
                forbiden = value;
                if (value)
                {
                    if (square.Colour == ChessEngine.Model.Player.PlayerColour.White)
                    {
                        renderer.material = parent.matWhiteForbiden;
                    }
                    else
                    {
                        renderer.material = parent.matBlackForbiden;
                    }
                }
                else
                {
                    SetMaterial(mat);
                }
            }
        }
    }

    /// <summary>
    /// Set by a piece when it arrives at the end of its move and cleared when it leaves.
    /// </summary>
    public GameObject Piece
    {
        get
        {
            return piece;
        }
        set
        {
            piece = value;
        }
    }

    public ChessEngine.Model.Square Square
    {
        get
        {
            return square;
        }
        set
        {
            square = value;
        }
    }
}
