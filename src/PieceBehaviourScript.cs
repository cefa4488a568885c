/*
 * Drives one chess piece on the board: its highlight material, its selection on touch, its
 * animated move between square objects and the marking of its target squares. A touch either
 * selects this piece, when its owner is a human whose turn it is, or plays the selected piece's
 * capturing move through Game.MakeAMove, when this piece stands on a square marked as that piece's
 * target. MoveTo frees the old square at once, but the DoMove coroutine gives the target square
 * its Piece only on arrival, then plays the landing sound and raises the position-changed event on
 * the parent PiecesBehaviourScript. ShowPossibleMoves and HidePossibleMoves must be called in
 * pairs, since the move lists stay cached and the squares stay marked until hidden.
 */
using UnityEngine;
using System.Collections;
using ChessEngine.Model;
public class PieceBehaviourScript : MonoBehaviour
{
    /// <summary>
    /// Set by each MoveTo call; when false, DoMove arrives without playing the move sound.
    /// </summary>
    private bool doMoveAudio = true;
    private Renderer renderer;
    /// <summary>
    /// Base materials restored whenever no highlight applies; SetMaterial replaces them.
    /// </summary>
    private Material[] mat;
    private Material matSelected;
    private Material matCheck;
    /// <summary>
    /// Filled in Start from the parent's MatCapturable.
    /// </summary>
    private Material matCheckMate;
    private bool selected;
    private bool inCheck;
    private bool inCheckMate;

    /// <summary>
    /// Square object this piece stands on, or is moving to, since MoveTo switches it to the target
    /// before the animation starts.
    /// </summary>
    private GameObject square;

    private Piece piece;
    /// <summary>
    /// Null while moves are hidden. ShowPossibleMoves fills both lists together and
    /// HidePossibleMoves nulls both, so they are null or non-null at the same time.
    /// </summary>
    private Moves possibleMoves;
    private Moves forbidenMoves;

    /// <summary>
    /// Keeps DoMove looping and is cleared on arrival. The fields below are written by MoveTo and
    /// read every frame by DoMove; from and to are offsets from center, which is zero for a
    /// straight move.
    /// </summary>
    private bool onMove;
    private float distance;
    private Vector3 from;
    private Vector3 to;
    private Vector3 center;
    private float startTime;

    private PiecesBehaviourScript piecesBehaviour;

    /// <summary>
    /// Reads the highlight materials from the parent PiecesBehaviourScript, so every piece must sit
    /// under one.
    /// </summary>
    void Start()
    {
        renderer = GetComponent<Renderer>();
        mat = renderer.sharedMaterials;

        piecesBehaviour = GetComponentInParent<PiecesBehaviourScript>();

        matSelected = piecesBehaviour.MatSelected;
        matCheck = piecesBehaviour.MatCheck;
        matCheckMate = piecesBehaviour.MatCapturable;
    }

    void Update()
    {
    }

    /// <summary>
    /// Runs once per frame until arrival. The path fraction is elapsed time times Speed divided by
    /// distance; Lerp and Slerp clamp it to 1, so the piece lands exactly on the target and the
    /// arrival test, which Unity's Vector3 equality makes approximate, succeeds.
    /// </summary>
    IEnumerator DoMove()
    {
        while (onMove)
        {
            float distCovered = (Time.time - startTime) * piecesBehaviour.Speed;           
            float fracJourney = distCovered;
            // A zero distance would divide by zero; from and to are then equal, so any fraction
            // already lands on the target.
            if (distance != 0)
            {
                fracJourney = distCovered / distance;
            }
            // A zero center means MoveTo chose a straight move.
            if (center.magnitude == 0)
            {
                transform.position = Vector3.Lerp(from, to, fracJourney);
            }
            else
            {
                // Slerp turns the offset from center toward the target offset, so adding center
                // back traces an arc above the board.
                transform.position = Vector3.Slerp(from, to, fracJourney);
                transform.position += center;
            }
            // Arrival: only now does the target square learn its piece, so it reports empty while
            // the piece is in flight.
            if (transform.position == square.transform.position)
            {
                square.GetComponent<SquareBehaviourScript>().Piece = gameObject;
                onMove = false;
                if (doMoveAudio)
                {
                    piecesBehaviour.Audio.PlayOneShot(piecesBehaviour.moveAudio);
                }                
                piecesBehaviour.SendPiecePositionChangeEvent();
            }
            // Resumes on the next frame.
            yield return null;
        }
    }
    
    public void MoveTo(GameObject targetSquare, bool jump)
    {
        MoveTo(targetSquare, jump, true);
    }

    /// <summary>
    /// Starts an animated move to targetSquare; doAudio decides whether the landing sound plays.
    /// </summary>
    public void MoveTo(GameObject targetSquare, bool jump, bool doAudio)
    {
        doMoveAudio = doAudio;
        distance = (targetSquare.transform.position - transform.position).magnitude;
        if (jump)
        {

            // For a jump, center is the midpoint lowered by a depth that grows with distance:
            // under 10 gives 2, under 20 gives 4, then 8, 16, 24, 32 and 40, and 48 from 70 up.
            // Example: from (-7,0,-7) to (-7,0,7), distance 14, center (-7,-4,0); from and to
            // become (0,4,-7) and (0,4,7), both about 8.06 long, so halfway the piece is at
            // (-7,4.06,0).
            center = (transform.position + targetSquare.transform.position) * 0.5F;
            if (distance < 10)
            {
                center -= new Vector3(0, 2, 0);
            }
            else if (distance < 20)
            {
                center -= new Vector3(0, 4, 0);
            }
            else if (distance < 30)
            {
                center -= new Vector3(0, 2 * Mathf.Pow(2, 2), 0);
            }
            else if (distance < 40)
            {
                center -= new Vector3(0, 2 * Mathf.Pow(2, 3), 0);
            }
            else if (distance < 50)
            {
                center -= new Vector3(0, 2 * Mathf.Pow(2, 3) + 2 * Mathf.Pow(2, 2), 0);
            }
            else if (distance < 60)
            {
                center -= new Vector3(0, 2 * Mathf.Pow(2, 4), 0);
            }
            else if (distance < 70)
            {
                center -= new Vector3(0, 2 * Mathf.Pow(2, 4) + 2 * Mathf.Pow(2, 2), 0);
            }
            else
            {
                center -= new Vector3(0, 2 * Mathf.Pow(2, 4) + 2 * Mathf.Pow(2, 3), 0);
            }
        }
        else
        {
            center = new Vector3(0, 0, 0);
        }
        from = transform.position - center;
        to = targetSquare.transform.position - center;
        startTime = Time.time;
        // Frees the old square now; the new one is claimed in DoMove on arrival.
        if (square != null)
        {
            square.GetComponent<SquareBehaviourScript>().Piece = null;
        }
        square = targetSquare;
        // The on-move event fires before the first animation frame.
        piecesBehaviour.SendPieceOnMoveEvent();
        onMove = true;
        StartCoroutine(DoMove());
    }

    /// <summary>
    /// Ignored for pieces out of play and while Speed is 100 or more.
    /// </summary>
    public void OnTouch()
    {
        if (piece.IsInPlay && piecesBehaviour.Speed < 100)
        { 
            // This piece stands on a square marked as a target of the selected piece, so the touch
            // is a capture.
            if (square != null && square.GetComponent<SquareBehaviourScript>().Selected)
            {
                GameObject selectedPiece = piecesBehaviour.GetComponentInParent<ChessManager>().getSelectedPiece();
                if (selectedPiece != null)
                {
                    // The selected piece's list is filled, because ShowPossibleMoves ran when it
                    // was selected.
                    foreach (Move m in selectedPiece.GetComponent<PieceBehaviourScript>().PossibleMoves)
                    {
                        if (m.To == square.GetComponent<SquareBehaviourScript>().Square)
                        {
                            // Restores this piece's own look before the move is made, with
                            // checkmate taking priority over check.
                            if (piece.IsInPlay && !selected)
                            {
                                if (inCheck && !inCheckMate)
                                {
                                    renderer.material = matCheck;
                                }
                                else if (inCheckMate)
                                {
                                    renderer.material = matCheckMate;
                                }
                                else
                                {
                                    renderer.materials = mat;
                                }
                            }
                           

                            Game.MakeAMove(m.Name, m.Piece, m.To);
                            
                            selectedPiece.GetComponent<PieceBehaviourScript>().Selected = false;
                            selectedPiece.GetComponent<PieceBehaviourScript>().HidePossibleMoves();

                            // Online, the move is sent reliably as one operation byte followed by
                            // the UTF-8 bytes of the from-square name and then the to-square name.
                            if (ChessManager.Multiplayer && ChessManager.Connected)
                            {
                                byte[] msg = System.Text.Encoding.UTF8.GetBytes(m.From.Name + m.To.Name);
                                byte[] msgFinal = new byte[msg.Length + 1];
                                msgFinal[0] = (byte)MultiplayerOperations.MoveToText;
                                System.Array.Copy(msg, 0, msgFinal, 1, msg.Length);

                                GooglePlayGames.PlayGamesPlatform.Instance.RealTime.SendMessageToAll(true, msgFinal); //true - reliable, send packets until confirmed
                            }

                            // Only the first move found to this square is played.
                            break;
                        }
                    }
                }
            }
            else if (piece.Player.Intellegence == Player.PlayerIntellegenceNames.Human && piece.Player==Game.PlayerToPlay)
            {
                // Deselects every other piece under the same parent, so at most one stays
                // selected; Equals skips this component itself.
                PieceBehaviourScript[] pieces = piecesBehaviour.GetComponentsInChildren<PieceBehaviourScript>();
                for (int i = 0; i < pieces.Length; i++)
                {
                    if (!Equals(pieces[i]))
                    {
                        pieces[i].Selected = false;
                        pieces[i].HidePossibleMoves();                        
                    }
                }

                // Touching the selected piece again deselects it.
                Selected = !Selected;
                if (selected)
                {
                    ShowPossibleMoves();
                }
                else
                {
                    HidePossibleMoves();
                }
                // Play uses the AudioSource's own clip, not the move or check clips.
                piecesBehaviour.Audio.Play();
            }
        }
        
    }

    /// <summary>
    /// The setter acts only on a change. Check switches to the check material and, while Speed is
    /// below 100, plays the check sound; clearing it restores the base materials even if the piece
    /// is selected.
    /// </summary>
    public bool InCheck
    {
        get
        {
            return inCheck;
        }
        set
        {
            if (inCheck != value)
            {
                inCheck = value;
                if (value)
                {
                    renderer.material = matCheck;                    
                    if (piecesBehaviour.Speed < 100)                    
                        piecesBehaviour.Audio.PlayOneShot(piecesBehaviour.checkAudio);                    
                }
                else
                {                    
                    renderer.materials = mat;
                }
            }
        }
    }

    /// <summary>
    /// Works like InCheck, but plays the check sound whatever the Speed.
    /// </summary>
    public bool InCheckMate
    {
        get
        {
            return inCheckMate;
        }
        set
        {
            if (inCheckMate != value)
            {
                inCheckMate = value;
                if (value)
                {
                    renderer.material = matCheckMate;
                    piecesBehaviour.Audio.PlayOneShot(piecesBehaviour.checkAudio);
                }
                else
                {
                    renderer.materials = mat;
                }
            }
        }
    }


    /// <summary>
    /// Selecting shows the selected material; deselecting falls back to checkmate, then check, then
    /// the base materials. The caller shows or hides the possible moves.
    /// </summary>
    public bool Selected
    {
        get
        {
            return selected;
        }
        set
        {
            if(selected!=value)
            {
                selected = value;
                if (!selected)
                {
                    if (inCheck && !inCheckMate)
                    {                       
                        renderer.material = matCheck;
                    }
                    else if (inCheckMate)
                    {				
                        renderer.material = matCheckMate;
                    }
                    else
                    {			
                        renderer.materials = mat;
                    }                        
                }           
                else
                {					
                    renderer.material = matSelected;
                }
            }
        }
    }

    /// <summary>
    /// Makes materials the new base, then reapplies a highlight, checked in the order selected,
    /// check, checkmate.
    /// </summary>
    public void SetMaterial(Material[] materials)
    {
        renderer.sharedMaterials = materials;
        mat = renderer.sharedMaterials;
        if (selected)
        {
            renderer.material = matSelected;
        }
        else if (inCheck && !inCheckMate)
        {
            renderer.material = matCheck;
        }
        else if (inCheckMate)
        { 
            renderer.material = matCheckMate;
        }        
    }

    public Piece Piece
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

    public GameObject Square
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

    /// <summary>
    /// Null unless ShowPossibleMoves has run since the last HidePossibleMoves.
    /// </summary>
    public Moves PossibleMoves
    {
        get
        {
            return possibleMoves;
        }
    }

    /// <summary>
    /// Generates moves only when none are cached, so repeated calls keep the first result. Each
    /// legal target square is marked Selected and each forbidden one Forbiden, looked up in
    /// ChessManager.Squares by the target square's name.
    /// </summary>
    public void ShowPossibleMoves()
    {

        if (possibleMoves == null)
        {
            possibleMoves = new Moves();
            forbidenMoves = new Moves();

            piece.GenerateLegalAndForbidenMoves(possibleMoves, forbidenMoves);
            
            for (int i = 0; i < possibleMoves.Count; i++)
            {
                GameObject targetSquare = piecesBehaviour.GetComponentInParent<ChessManager>().Squares[possibleMoves[i].To.Name];
                targetSquare.GetComponent<SquareBehaviourScript>().Selected = true;
            }

            for (int i = 0; i < forbidenMoves.Count; i++)
            {
                GameObject targetSquare = piecesBehaviour.GetComponentInParent<ChessManager>().Squares[forbidenMoves[i].To.Name];
                targetSquare.GetComponent<SquareBehaviourScript>().Forbiden = true;
            }


        }
    }

    /// <summary>
    /// Unmarks the squares ShowPossibleMoves marked and drops both lists, so the next show
    /// generates them again for the position at that time.
    /// </summary>
    public void HidePossibleMoves()
    {
        if (possibleMoves != null)
        {
            for (int i = 0; i < possibleMoves.Count; i++)
            {
                GameObject targetSquare = piecesBehaviour.GetComponentInParent<ChessManager>().Squares[possibleMoves[i].To.Name];
                targetSquare.GetComponent<SquareBehaviourScript>().Selected = false;
            }
            possibleMoves = null;
            for (int i = 0; i < forbidenMoves.Count; i++)
            {
                GameObject targetSquare = piecesBehaviour.GetComponentInParent<ChessManager>().Squares[forbidenMoves[i].To.Name];
                targetSquare.GetComponent<SquareBehaviourScript>().Forbiden = false;
            }
            forbidenMoves = null;
        }
    }

}
