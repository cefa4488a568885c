using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using ChessEngine.Factories;
using ChessEngine.Model;
using ChessEngine.Model.AI;
using StockFish;

/// <summary>
/// 
/// 3D chess game engine using Unity3d.
/// 
/// Class that turns chess engine calls into animations.
/// Also has methods to provide access to the interface classes.
/// 
/// </summary>
public class ChessManager : MonoBehaviour
{

	/// <summary>
	/// This class raise events when the chess AI is processing a move.
	/// The event emits a time in seconds so the UI can display countdown.
	/// </summary>
	public class ThinkingEvent : UnityEvent<double> {}

	#region Attributes

	/// <summary>
	/// If enabled, moves will be played without animation. 
	/// </summary>
	public bool Jump { get; set; }

	/// <summary>
	/// If enabled, network multiplayer will be available.
	/// </summary>
	public static bool Multiplayer { get; set; }

	/// <summary>
	/// If enabled, game will have multiplayer connection established.
	/// </summary>
	public static bool Connected { get; set; }

	/// <summary>
	/// If stockfish chess AI is allowed to play.
	/// </summary>
	public bool Stockfish { get; set; }

	/// <summary>
	/// If chess AI shall play actively dumb.
	/// (Not the same as to be lame in range of "Playing level")
	/// </summary>
	public bool Dummies { get; set; }

	/// <summary>
	/// True shows pieces that are captured - false hides and collects pieces to the sides.
	/// Only cosmetic, doesn't affect gameplay.
	/// </summary>
	public bool showCapturedPieces = true;
	
	/// <summary>
	/// Thinking time left for Player to play
	/// Dedicated event handler for UI interfaces.
	/// </summary>
	public static ThinkingEvent thinkingEvent = new ThinkingEvent();
	
	#endregion

	#region Constants

		#region Delegates

		/// <summary>
		/// This class turn chess engine events into indirect method calls in the user interfaces.
		/// </summary>
		public delegate void GameEvent();

		#endregion

	#endregion

	#region Events

	/// <summary>
	/// Fired when any piece changes position in the Board.
	/// </summary>
	public event GameEvent BoardPositionChanged;
	/// <summary>
	/// Piece animation that has been asked to be moved, is on move.
	/// </summary>
	public event GameEvent PiecePositionChanged;
	/// <summary>
	/// Declares piece that has been asked to be moved, is on move.
	/// </summary>
	public event GameEvent PieceOnMove;

	#region Event handlers

	/// <summary>
	/// Send notification that the game board position has changed.
	/// The user intelligence will need to work and another movement will come to place.
	/// </summary>
	public void SendBoardPositionChangeEvent()
	{
		if (BoardPositionChanged != null)
			BoardPositionChanged();
	}

	/// <summary>
	/// Send notification that a piece is movinf in the board.
	/// It is either an animation or a jumping displacement of the piece representation on the board.
	/// </summary>
	public void SendPiecePositionChangeEvent()
	{
		if (PiecePositionChanged != null)
			PiecePositionChanged();
	}

	/// <summary>
	/// Sent notification when a piece rotation is under way around its local axis.
	/// It is either an animation, or a simple rotation towards the observer.
	/// </summary>
	public void SendPieceOnMoveEvent()
	{
		if (PieceOnMove != null)
			PieceOnMove();
	}
	#endregion

	#endregion

	#region Declarations

	public bool resumed;
	private int count;
	private int movesCount; 
	private int undoCount;
	private int undoMovesCount; 
	private bool reset;

	private GameObject aPiece;
	private GameObject aSquare;
	private GameObject whiteKing;
	private GameObject blackKing;
	private List<Move> moves;
	private List<Move> undoMoves;
	private Move move;
	private Move undoMove;
	private bool onMove;
	private bool undoOnMove;
	private bool roque;

    private Dictionary<string, GameObject> squares;
    private Dictionary<Piece.PieceIdentifierCodes, GameObject> pieces;

	private List<Vector3> whitePiecesCapturedPositions;
	private int nbWhitePiecesCaptured;
	private List<Vector3> blackPiecesCapturedPositions;
	private int nbBlackPiecesCaptured;

	public Mesh meshQueen;
	public Mesh meshBishop;
	public Mesh meshKnight;
	public Mesh meshRook;
	public Mesh meshPawn;

	private bool endOfGame;

	// stockfish
	StockFish.Engine stockFishEngine;
	private decimal stockFishMultiPV;
	private decimal stockFishLevel;
	private bool stockfishIsThinking;
	private double stockfishThinkingTime;
	private double thinkingTime;
	private bool stockfishInError;
	StockFish.Position pos;
	
	#endregion
	
	#region Events Start, Awake and Update
	
	/// <summary>
	/// initialize chess engine system
	/// </summary>
	private void Awake() {
		// all moves
		this.moves = new List<Move>();
		// for undo actions
		this.undoMoves = new List<Move>();

		// stockfish
		// Request make a move from black AI
		StockFish.Search.BoardPositionChanged += new StockFish.Search.GameEvent(Stockfish_BoardPositionChanged);
		// Stockfish and both built-in brains share one thinking-start handler, which does nothing.
		StockFish.Search.ThinkingBeginningEvent  += new StockFish.Search.GameEvent (Player_ThinkingBeginning);

	    if (Application.isMobilePlatform) {
	        Game.BackupGamePath = System.IO.Path.Combine(Application.persistentDataPath, "Autosave.chess");
        } else {
            Game.BackupGamePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "Autosave.chess");
        }
		
		// Request make a move from white AI
		Game.BoardPositionChanged += new Game.GameEvent(Chess_BoardPositionChanged);
		
		// attach to both AIs events for countdown events
		Game.PlayerWhite.Brain.MoveConsideredEvent  += new Brain.BrainEvent(Player_MoveConsidered);
		Game.PlayerBlack.Brain.MoveConsideredEvent  += new Brain.BrainEvent(Player_MoveConsidered);
		Game.PlayerWhite.Brain.ThinkingBeginningEvent += new Brain.BrainEvent(Player_ThinkingBeginning);
		Game.PlayerBlack.Brain.ThinkingBeginningEvent += new Brain.BrainEvent(Player_ThinkingBeginning);

		// init representation objects
		foreach (PiecesBehaviourScript aPieces in GetComponentsInChildren<PiecesBehaviourScript>()) {
			aPieces.PiecePositionChanged += new PiecesBehaviourScript.GameEvent(Chess_PiecePositionChanged);
			aPieces.PieceOnMove += new PiecesBehaviourScript.GameEvent(Chess_PieceOnMove);
		}

		// positions for captured pieces
		whitePiecesCapturedPositions = new List<Vector3>();
		// Sixteen slots per side, two columns of eight beside the board. The capture counters
		// index into them, so at most 16 captures per side fit.
		whitePiecesCapturedPositions.Add(new Vector3(-11, 0, -7));
		whitePiecesCapturedPositions.Add(new Vector3(-11, 0, -6));
		whitePiecesCapturedPositions.Add(new Vector3(-11, 0, -5));
		whitePiecesCapturedPositions.Add(new Vector3(-11, 0, -4));
		whitePiecesCapturedPositions.Add(new Vector3(-11, 0, -3));
		whitePiecesCapturedPositions.Add(new Vector3(-11, 0, -2));
		whitePiecesCapturedPositions.Add(new Vector3(-11, 0, -1));
		whitePiecesCapturedPositions.Add(new Vector3(-11, 0, 0));
		whitePiecesCapturedPositions.Add(new Vector3(-10, 0, -7));
		whitePiecesCapturedPositions.Add(new Vector3(-10, 0, -6));
		whitePiecesCapturedPositions.Add(new Vector3(-10, 0, -5));
		whitePiecesCapturedPositions.Add(new Vector3(-10, 0, -4));
		whitePiecesCapturedPositions.Add(new Vector3(-10, 0, -3));
		whitePiecesCapturedPositions.Add(new Vector3(-10, 0, -2));
		whitePiecesCapturedPositions.Add(new Vector3(-10, 0, -1));
		whitePiecesCapturedPositions.Add(new Vector3(-10, 0, 0));
		blackPiecesCapturedPositions = new List<Vector3>();
		blackPiecesCapturedPositions.Add(new Vector3(11, 0, 7));
		blackPiecesCapturedPositions.Add(new Vector3(11, 0, 6));
		blackPiecesCapturedPositions.Add(new Vector3(11, 0, 5));
		blackPiecesCapturedPositions.Add(new Vector3(11, 0, 4));
		blackPiecesCapturedPositions.Add(new Vector3(11, 0, 3));
		blackPiecesCapturedPositions.Add(new Vector3(11, 0, 2));
		blackPiecesCapturedPositions.Add(new Vector3(11, 0, 1));
		blackPiecesCapturedPositions.Add(new Vector3(11, 0, 0));
		blackPiecesCapturedPositions.Add(new Vector3(10, 0, 7));
		blackPiecesCapturedPositions.Add(new Vector3(10, 0, 6));
		blackPiecesCapturedPositions.Add(new Vector3(10, 0, 5));
		blackPiecesCapturedPositions.Add(new Vector3(10, 0, 4));
		blackPiecesCapturedPositions.Add(new Vector3(10, 0, 3));
		blackPiecesCapturedPositions.Add(new Vector3(10, 0, 2));
		blackPiecesCapturedPositions.Add(new Vector3(10, 0, 1));
		blackPiecesCapturedPositions.Add(new Vector3(10, 0, 0));

	}
	
	/// <summary>
	/// initialize stockfish instance
	/// </summary>
	private void Start() {
		this.stockFishEngine = new StockFish.Engine ();
	}
	#endregion
	
	#region Public methods: StartChess
	/// <summary>
	/// Try to load game from previously saved points. Also called at game start.
	/// On fail it will start a new game
	/// </summary>
	public void StartChess() {
		Multiplayer = false;
		Connected = false;
		this.reset = false;
		this.resumed = false;
		// start new game
		if (!Game.LoadBackup ()) {
			this.resumed = true;
			this.StartGame (2, Player.PlayerIntellegenceNames.Human, Player.PlayerIntellegenceNames.Computer);
			this.InitializeGameObjects ();
		} else {
			this.InitializeGameObjects ();
		}
	}
	#endregion

	#region Public methods: New Game

	/// <summary>
	/// Start a new game
	/// </summary>
	/// <param name="difficultyLevel">
	/// A <see cref="System.Int32"/>
	/// </param>
    /// <param name="playerWhite">
	/// A <see cref="Player.PlayerIntellegenceNames"/>
	/// </param>
    /// <param name="playerBlack">
	/// A <see cref="Player.PlayerIntellegenceNames"/>
	/// </param>
	public void StartNewGame(int difficultyLevel, Player.PlayerIntellegenceNames playerWhite, Player.PlayerIntellegenceNames playerBlack) {
		// A new game sets reset so InitializeGameObjects restores every piece model.
		this.reset = true;
		this.resumed = true;
		this.StartGame (difficultyLevel, playerWhite, playerBlack);
		this.InitializeGameObjects ();
	}
	#endregion
	
	#region Main Engine
	/// <summary>
	/// Processes up all static and dynamic logic:
	/// which AI has to play;
	/// wether to execute undo clicked  on the interface;
	/// a piece is on the square;
	/// pieces representations are in Check/CheckMate status
	/// start AI thinking for the next move
	/// </summary>
	private void Update()
	{
		#region Undo routine
		// to be executed after an Undo movement has been clicked on the interface
		if (this.undoMove != null)
		{
			// An undo replays the move backwards: the piece goes from its destination back to its
			// From square.
			if (!this.undoOnMove)
			{
				if (!this.roque)
				{
	                // do move
	                aSquare = squares[undoMove.From.Name];
					aPiece = pieces[undoMove.Piece.IdentifierCode];

					// cancel any selected piece movement
					foreach (var pair in pieces) {
						if (pair.Value.GetComponent<PieceBehaviourScript>().Selected) {
							pair.Value.GetComponent<PieceBehaviourScript>().Selected = false;
							pair.Value.GetComponent<PieceBehaviourScript> ().HidePossibleMoves();
						}
					}

	                // check to see if another piece is to be resurrected
	                if (undoMove.PieceCaptured != null)
	                {
	                    int pieceIdCode = (int)undoMove.PieceCaptured.IdentifierCode;

	                    pieces[undoMove.PieceCaptured.IdentifierCode].transform.localScale = new Vector3(0.9f, 0.8f, 0.9f);
	                    // The captured piece reappears on the square the undone move went to. The
	                    // capture counter of its side goes down so the next capture reuses the
	                    // freed slot.
	                    if (pieceIdCode < 16)
	                    {
	                        pieces[undoMove.PieceCaptured.IdentifierCode].transform.position = squares[undoMove.To.Name].transform.position;
	                        nbBlackPiecesCaptured--;
	                    }
	                    else
	                    {
	                        pieces[undoMove.PieceCaptured.IdentifierCode].transform.position = squares[undoMove.To.Name].transform.position;
	                        nbWhitePiecesCaptured--;
	                    }

						if (!this.showCapturedPieces)
	                      	pieces[undoMove.PieceCaptured.IdentifierCode].GetComponent<Renderer>().enabled = true;
	                }

					// check for promotion by changing the Representations meshes
					if ((undoMove.Piece.Name == Piece.PieceNames.Pawn) && (!this.aPiece.tag.Contains("Pawn"))) {
						this.aPiece.GetComponent<MeshFilter> ().mesh = this.meshPawn;
						this.aPiece.tag = "Pawn";
					}
				}

				// move animation
				aPiece.GetComponent<PieceBehaviourScript> ().MoveTo (aSquare, this.Jump);
				undoOnMove = true;
			}
			// check to see if anim was finished
			if (aPiece.transform.position == aSquare.transform.position)
			{
				// Undoing a castling also returns the rook from d/f to its corner a/h in a second
				// pass. The roque flag keeps that pass from repeating.
				if (undoMove.Description.Contains("O-O") && !this.roque)
				{
					switch(undoMove.To.Name)
					{
						case "c1": { aPiece = this.pieces[Piece.PieceIdentifierCodes.WhiteQueensRook]; this.aSquare = this.squares["a1"]; break; }
						case "g1": { aPiece = this.pieces[Piece.PieceIdentifierCodes.WhiteKingsRook]; this.aSquare = this.squares["h1"]; break; }
						case "c8": { aPiece = this.pieces[Piece.PieceIdentifierCodes.BlackQueensRook]; this.aSquare = this.squares["a8"]; break; }
						case "g8": { aPiece = this.pieces[Piece.PieceIdentifierCodes.BlackKingsRook]; this.aSquare = this.squares["h8"]; break; }
					}
					this.roque = true;
				}
				else
				{
					// check for check or checkmate conditions
					if (Game.MoveHistory.Last != null) {
						if (Game.MoveHistory.Last.EnemyStatus == Player.PlayerStatusNames.InCheck)
						{
							// turn enemy in check
							if (Game.MoveHistory.Last.Piece.Player.Colour == Player.PlayerColour.White)
								this.blackKing.GetComponent<PieceBehaviourScript> ().InCheck = true;
							else
								this.whiteKing.GetComponent<PieceBehaviourScript> ().InCheck = true;
						} else {
							// turn it off
							if (Game.MoveHistory.Last.Piece.Player.Colour == Player.PlayerColour.White)
								this.blackKing.GetComponent<PieceBehaviourScript> ().InCheck = false;
							else
								this.whiteKing.GetComponent<PieceBehaviourScript> ().InCheck = false;	
						}

						if (Game.MoveHistory.Last.Status == Player.PlayerStatusNames.InCheck)
						{
							// turn itself in check
							if (Game.MoveHistory.Last.Piece.Player.Colour == Player.PlayerColour.White)
								this.whiteKing.GetComponent<PieceBehaviourScript> ().InCheck = true;
							else
								this.blackKing.GetComponent<PieceBehaviourScript> ().InCheck = true;
						} else {
							// turn it off
							if (Game.MoveHistory.Last.Piece.Player.Colour == Player.PlayerColour.White)
								this.whiteKing.GetComponent<PieceBehaviourScript> ().InCheck = false;
							else
								this.blackKing.GetComponent<PieceBehaviourScript> ().InCheck = false;	
						}
					}
					// change status so to not loop back into roque routine again
					this.roque = false;
					// clear undo completed move
					this.undoMove = null;
					// iterate undo movements
					this.undoCount++;
					this.SendBoardPositionChangeEvent ();
				}
				// change status to await new undo movements
				this.undoOnMove = false;
			}
		}
		// update last undo was clicked
		else {
			// update undo movement buffer
			if (this.undoCount < this.undoMoves.Count) {
				// The catch keeps a list change during this read from stopping the frame; the same
				// index is read again on the next frame.
				try {
					this.undoMove = this.undoMoves [this.undoCount];
				} catch (InvalidOperationException) {
					// ignore the exception, we'll fix it in the next iteration
				}
			}
		}
		#endregion

		#region Redo routine
		// to be executed after a move has been executed on chess engine already
		if (this.move != null)
		{
			if (!this.onMove)
			{
				// The counter advances only on the first leg of a move. The rook leg of a castling
				// reuses the same move and must not count twice.
				if (!this.roque && this.count < Game.MoveHistory.Count)
				{
					// go to new destination
					aSquare = this.squares[this.move.To.Name];
					aPiece = this.pieces[this.move.Piece.IdentifierCode];

					// increment counter
					this.count++;
				}
				// During a resume the moves are replayed with the extra false argument, and normal
				// MoveTo is used once the resume has finished.
				if(!this.resumed)
					aPiece.GetComponent <PieceBehaviourScript>().MoveTo(aSquare, Jump, false);
				else
					aPiece.GetComponent <PieceBehaviourScript>().MoveTo(aSquare, Jump);
				onMove = true;
			}
			// check to see if anim was finished
			if (aPiece.transform.position == aSquare.transform.position)
			{
				// hide enemy possible moves
				foreach (var pair in pieces)
					pair.Value.GetComponent<PieceBehaviourScript> ().HidePossibleMoves ();
			
                // check to see if another piece is to be removed
                if (move.PieceCaptured != null)
                {
                    int pieceIdCode = (int)move.PieceCaptured.IdentifierCode;

                    // deselect captured piece
                    pieces[move.PieceCaptured.IdentifierCode].GetComponent<PieceBehaviourScript>().Selected = false;

					// The captured piece is shrunk by 0.3 on each axis. Undo restores the full
					// scale of 0.9, 0.8, 0.9 rather than adding the amount back.
					pieces[move.PieceCaptured.IdentifierCode].transform.localScale += new Vector3(-0.3f, -0.3f, -0.3f);
                    // Identifier codes below 16 are treated as black pieces and go to the black
                    // capture area. The running counters index the 16 slots per side prepared in
                    // Awake.
                    if (pieceIdCode < 16)
                        pieces[move.PieceCaptured.IdentifierCode].transform.position = this.blackPiecesCapturedPositions[nbBlackPiecesCaptured++]; 
                    else
                        pieces[move.PieceCaptured.IdentifierCode].transform.position = this.whitePiecesCapturedPositions[nbWhitePiecesCaptured++];

					if (!this.showCapturedPieces)
                      	pieces[move.PieceCaptured.IdentifierCode].GetComponent<Renderer>().enabled = false;
                }
				
				// update enemy representation in case of CheckMate or in case of Check		
				switch(move.EnemyStatus)
				{
                    case Player.PlayerStatusNames.InCheck: {
                        if (move.Piece.Player.Colour == Player.PlayerColour.White)
                            this.blackKing.GetComponent<PieceBehaviourScript>().InCheck = true;
                        else
                            this.whiteKing.GetComponent<PieceBehaviourScript>().InCheck = true;
                        break;
                    }
                    case Player.PlayerStatusNames.InCheckMate: {
					    if (move.Piece.Player.Colour == Player.PlayerColour.White)
					       this.blackKing.GetComponent <PieceBehaviourScript>().InCheckMate = true;
					    else
						   this.whiteKing.GetComponent <PieceBehaviourScript>().InCheckMate = true;
					    // Checkmate freezes the AI loop and blocks undo until a new game or resume
					    // clears this flag.
					    endOfGame = true;
                        break;
                    }
				    default: {
                        if (move.Piece.Player.Colour == Player.PlayerColour.White)
                            this.blackKing.GetComponent<PieceBehaviourScript>().InCheck = false;
                        else
                            this.whiteKing.GetComponent<PieceBehaviourScript>().InCheck = false;
                        break;
                    }
                }
				switch(move.Status)
				{
                    case Player.PlayerStatusNames.InCheck: {
                        if (move.Piece.Player.Colour == Player.PlayerColour.White)
                            this.whiteKing.GetComponent<PieceBehaviourScript>().InCheck = true;
                        else
                            this.blackKing.GetComponent<PieceBehaviourScript>().InCheck = true;
                        break;
                    }
                    case Player.PlayerStatusNames.InCheckMate: {
                        if (move.Piece.Player.Colour == Player.PlayerColour.White)
                            this.whiteKing.GetComponent<PieceBehaviourScript>().InCheckMate = true;
                        else
                            this.blackKing.GetComponent<PieceBehaviourScript>().InCheckMate = true;
                        endOfGame = true;
                        break;
                    }
                    default: {
					    if (move.Piece.Player.Colour == Player.PlayerColour.White)
						    this.whiteKing.GetComponent<PieceBehaviourScript>().InCheck = false;
					    else
						    this.blackKing.GetComponent<PieceBehaviourScript>().InCheck = false;
                        break;
                    }
				}

				// check for promotion by changing the Representations meshes
				if (move.Piece.HasBeenPromoted && move.IsPromotion())
				{
					switch(move.Piece.Name)
					{
                        case Piece.PieceNames.Queen: {
                            if (!this.meshQueen.name.Contains(aPiece.tag)) {
                                this.aPiece.GetComponent<MeshFilter> ().mesh = this.meshQueen;
                                this.aPiece.tag = "Queen";
                            }
                            break;
                        }
                        case Piece.PieceNames.Bishop: {
                            if (!this.meshBishop.name.Contains(this.aPiece.tag)) {
                                this.aPiece.GetComponent<MeshFilter> ().mesh = this.meshBishop;
                                this.aPiece.tag = "Bishop";
                            }
						    break;
                        }
                        case Piece.PieceNames.Knight: {
						    if (!this.meshKnight.name.Contains(this.aPiece.tag)) {
                                this.aPiece.GetComponent<MeshFilter> ().mesh = this.meshKnight;
                                this.aPiece.tag = "Knight";
                            }
						    break;
                        }
                        case Piece.PieceNames.Rook: {
						    if (!this.meshRook.name.Contains(this.aPiece.tag)) {
                                this.aPiece.GetComponent<MeshFilter> ().mesh = this.meshRook;
                                this.aPiece.tag = "Rook";
                            }
						    break;
                        }
					}
				}

				// castling: the rook is moved as well
				if (move.Description.Contains("O-O") && !this.roque) {
					switch (move.To.Name) {
					    case "c1": 
						    this.aPiece = this.pieces [Piece.PieceIdentifierCodes.WhiteQueensRook];
						    this.aSquare = this.squares ["d1"];
						    break;
					    case "g1": 
						    this.aPiece = this.pieces [Piece.PieceIdentifierCodes.WhiteKingsRook];
						    this.aSquare = this.squares ["f1"];
						    break;
					    case "c8": 
						    this.aPiece = this.pieces [Piece.PieceIdentifierCodes.BlackQueensRook];
						    this.aSquare = this.squares ["d8"];
						    break;
					    case "g8": 
						    this.aPiece = this.pieces [Piece.PieceIdentifierCodes.BlackKingsRook];
						    this.aSquare = this.squares ["f8"];
						    break;
					}

					this.roque = true;
				} else {
					this.roque = false;
					// Clearing the move lets the next frame pick up the following entry at index
					// count.
					this.move = null;
					this.SendBoardPositionChangeEvent ();
				}
				this.onMove = false;
			} 
		}
		// update last movement code
		else {
			// Moves are played in the order they were recorded, one per animation, indexed by
			// count.
			if (this.count < this.moves.Count) {
				try {
					this.move = this.moves [this.count];
				} catch (InvalidOperationException) {
					// ignore the exception, we'll fix it in the next iteration
				}
			}
			else
			{
				#region Reaches the end of resume game
				// reached the end of resume. Put back on old speed
				if (!this.resumed) {
					// set game resume speed
					foreach (PiecesBehaviourScript aPieces in GetComponentsInChildren<PiecesBehaviourScript>()) 
						aPieces.Speed = 15; // game normal speed
					this.resumed = true;

					// stockfish level
					this.SetStockFishLevel();
				}
				#endregion

                if (Game.PlayerToPlay.Intellegence == Player.PlayerIntellegenceNames.Computer)
                {
                    // When a multiplayer connection is live, the computer side is not driven from
                    // here.
                    if (!Multiplayer || !Connected)
                    {
                        #region Main loop for ongoing game
                        //Unity engine race condition issue
                        if (!Game.PlayerToPlay.Brain.IsThinking
                            && count == Game.MoveHistory.Count
                            && !endOfGame
                            && undoMove == null)
                        {
                            if (this.Stockfish)
                            {
                                #region Stockfish AI - Edge race condition

                                // start thinking when stockfish is idle or has failed
                                if (!this.stockfishIsThinking || this.stockfishInError)
                                {
                                    // Can't use stockfish for the first moves, or after it has failed
                                    if (Game.MoveHistory.Count < 2 || this.stockfishInError)
                                    {
                                        Game.Think(); // Make AI think
                                        // The countdown is the whole clock spread over
                                        // ClockMaxMoves, in seconds: a 20 minute clock (1,200,000
                                        // ms) over 120 moves gives 10 seconds. The UI is only
                                        // notified when more than 3 seconds are expected, and
                                        // never while recovering from a Stockfish error.
                                        this.thinkingTime = Game.ClockTime.TotalMilliseconds / Game.ClockMaxMoves / 1000;
                                        if (this.thinkingTime > 3 && !this.stockfishInError)
                                            thinkingEvent.Invoke(this.thinkingTime);
                                        this.stockfishThinkingTime = 0;

                                        // restart stockfish thread
                                        if (this.stockfishInError)
                                        {
                                            // A failed engine is disposed and replaced, and its
                                            // skill options are set again because the new instance
                                            // does not inherit them.
                                            this.stockFishEngine.Dispose();
                                            this.stockFishEngine = new StockFish.Engine();
                                            this.SetStockFishLevel();
                                            this.stockfishInError = false;
                                            this.stockfishIsThinking = false;
                                        }
                                    }
                                    else if (Engine.Threads == null || Engine.Threads.Count < 1 || Engine.Threads[0].exit)
                                    {
                                        this.stockfishInError = true;
                                    }
                                    else
                                    {
                                        try
                                        {
                                            // stockfish string
                                            string commands = "startpos moves";
                                            // The whole game is replayed from the start position
                                            // each time. A promotion is sent with the letter of
                                            // its piece.
                                            foreach (Move move in Game.MoveHistory)
                                                commands += " " + move.From.Name + move.To.Name + (move.IsPromotion() ? "qrbn"[move.Name - Move.MoveNames.PawnPromotionQueen].ToString() : string.Empty);
                                            // startpos
                                            this.pos = new StockFish.Position("rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR w KQkq - 0 1", 0, Engine.Threads.main());
                                            // moves
                                            Stack<string> stack = Misc.CreateStack(commands);
                                            // load position in stockfish
                                            Uci.position(this.pos, stack);

                                            // set movement time
                                            decimal time = Game.DifficultyLevel * 2 * 60 * 1000
                                                * Game.DifficultyLevel / 16;
                                            // restricted dummy level
                                            if (this.Dummies)
                                                time = time * Math.Ceiling(Game.DifficultyLevel * 1.25m) / 40;

                                            // restricted number of moves on current clock time
                                            time = time / Game.ClockMaxMoves;

                                            // send command and time
                                            commands = "movetime " + Math.Round(time) + " depth " + (this.stockFishLevel + 1);
                                            stack = Misc.CreateStack(commands);
                                            Uci.go(this.pos, stack);

                                            this.stockfishIsThinking = true;
                                            this.stockfishThinkingTime = 0;
                                            // The watchdog below measures against this value in
                                            // seconds, taken from the rounded millisecond value
                                            // that was sent to the engine.
                                            this.thinkingTime = Math.Round((double)time) / 1000;
                                            if (this.thinkingTime > 3)
                                                thinkingEvent.Invoke(this.thinkingTime);
                                        }
                                        catch (Exception)
                                        {
                                            this.stockfishInError = true;
                                        }
                                    }
                                }
                                else
                                {
                                    // Time.deltaTime is in seconds, matching thinkingTime.
                                    this.stockfishThinkingTime += Time.deltaTime;

                                    // Watchdog: a search that overruns its expected time is marked
                                    // as failed, so the next frame falls back to the built-in AI
                                    // and restarts the engine. Short searches get a fixed 2 second
                                    // allowance, and the allowed factor then shrinks from 2.0 to
                                    // 1.1 as the expected time grows. For example, 2.5 s expected
                                    // may run up to 4.75 s.
                                    if (this.thinkingTime < 1)
                                    {
                                        if (this.stockfishThinkingTime > 2)
                                            this.stockfishInError = true;
                                    }
                                    else if (this.thinkingTime < 2)
                                    {
                                        if (this.stockfishThinkingTime > this.thinkingTime * 2)
                                            this.stockfishInError = true;
                                    }
                                    else if (this.thinkingTime < 3)
                                    {
                                        if (this.stockfishThinkingTime > this.thinkingTime * 1.9)
                                            this.stockfishInError = true;
                                    }
                                    else if (this.thinkingTime < 4)
                                    {
                                        if (this.stockfishThinkingTime > this.thinkingTime * 1.8)
                                            this.stockfishInError = true;
                                    }
                                    else if (this.thinkingTime < 5)
                                    {
                                        if (this.stockfishThinkingTime > this.thinkingTime * 1.7)
                                            this.stockfishInError = true;
                                    }
                                    else if (this.thinkingTime < 6)
                                    {
                                        if (this.stockfishThinkingTime > this.thinkingTime * 1.6)
                                            this.stockfishInError = true;
                                    }
                                    else if (this.thinkingTime < 7)
                                    {
                                        if (this.stockfishThinkingTime > this.thinkingTime * 1.5)
                                            this.stockfishInError = true;
                                    }
                                    else if (this.thinkingTime < 8)
                                    {
                                        if (this.stockfishThinkingTime > this.thinkingTime * 1.4)
                                            this.stockfishInError = true;
                                    }
                                    else if (this.thinkingTime < 9)
                                    {
                                        if (this.stockfishThinkingTime > this.thinkingTime * 1.3)
                                            this.stockfishInError = true;
                                    }
                                    else if (this.thinkingTime < 10)
                                    {
                                        if (this.stockfishThinkingTime > this.thinkingTime * 1.2)
                                            this.stockfishInError = true;
                                    }
                                    else
                                    {
                                        if (this.stockfishThinkingTime > this.thinkingTime * 1.1)
                                            this.stockfishInError = true;
                                    }
                                }
                                #endregion
                            }
                            else
                            {
                                Game.Think(); // Make AI think
                                this.thinkingTime = Game.ClockTime.TotalMilliseconds / Game.ClockMaxMoves / 1000;
                                if (this.thinkingTime > 3)
                                    thinkingEvent.Invoke(this.thinkingTime);
                            }
                        }
                        #endregion
                    }
                }
			
			}
		}
		#endregion
	}
	
	#endregion
	#region Specific event handlers
	
	/// <summary>
	/// Marks both kings and ends the game on stalemate.
	/// </summary>
	public void InStalemate()
	{
		// Both kings are shown in check as the stalemate marker.
		blackKing.GetComponent <PieceBehaviourScript>().InCheck = true;
		whiteKing.GetComponent <PieceBehaviourScript>().InCheck = true;
		endOfGame = true;
	}

	/// <summary>
	/// stockfish makes a move
	/// </summary>
	private void Stockfish_BoardPositionChanged()
	{
		try 
        {
			// there was a move
			if (!string.IsNullOrEmpty(StockFish.Search.BestMove) && (StockFish.Search.BestMove != "0000")) 
            {
				// convert stockfish (pawn to queen) move to current chess engine class data: e7e8q -> from e7 to e8, Q
				if (StockFish.Search.BestMove != "(none)") {
					// get squares
					string from = StockFish.Search.BestMove.Substring(0, 2);
					// A promotion letter in the fifth character picks the promoted piece.
					string to = StockFish.Search.BestMove.Substring(2, 2);
					string promotion = StockFish.Search.BestMove.Substring(4);
					Square squareFrom = Board.GetSquare (from);
					Square squareTo = Board.GetSquare (to);
					if (squareFrom != null && squareFrom.Piece != null && squareTo != null) {
						// get list of legal moves for the piece
						Moves legalMoves = new Moves ();
						squareFrom.Piece.GenerateLegalMoves (legalMoves);

						// find the legal move matching stockfish's choice
						bool foundMove = false;
						// Stockfish's choice is matched against this engine's own legal moves, so
						// only a move this engine accepts is played.
						foreach (Move moved in legalMoves) {
							if (moved.To == squareTo && (!moved.IsPromotion() || "qrbn".IndexOf(promotion) == moved.Name - Move.MoveNames.PawnPromotionQueen)) {
								Game.MakeAMove (moved.Name, moved.Piece, moved.To);
								foundMove = true;
								break;
							}
						}
					    if (!foundMove) {
								// no legal move matches, so no move
								this.stockfishInError = true;
						}
					} else {
						// no piece on the source square, so no move
						this.stockfishInError = true;
					}
				}
			} else {
                this.stockfishInError = true;
			}
			// Cleared on every path so the main loop can request the next search.
			this.stockfishIsThinking = false; // stockfish should already be parked, but just in case
		} 
        catch (Exception) 
        {
			this.stockfishInError = true;
			this.stockfishIsThinking = false;
		}
	}

	/// <summary>
	/// Main engine method to capture moves from chess engine classes to custom animations in UI
	/// </summary>
	private void Chess_BoardPositionChanged () {
		// add a move
		if (this.movesCount < Game.MoveHistory.Count) {
			// Each history entry is queued once for animation; movesCount is how many have been
			// taken so far.
			this.moves.Add(Game.MoveHistory[this.movesCount++]);

			// reset the countdown
			thinkingEvent.Invoke (0); 
		}
	}
	
	/// <summary>
	/// Event handler for the main engine about a move from a piece
	/// </summary>
	private void Chess_PiecePositionChanged(){
		this.SendPiecePositionChangeEvent();
	}
	
	/// <summary>
	/// Event handler for animation of a piece called to play
	/// </summary>
	private void Chess_PieceOnMove(){
		this.SendPieceOnMoveEvent();
	}
	
	/// <summary>
	/// Event handler for chess engine - black or human have sent a movement
	/// </summary>
	private void Player_MoveConsidered() {
	}
	
	/// <summary>
	/// Event handler for chess engine. automatically fires thinking for next AI whenever the current move has ended.
	/// For Human, every frame must check if it is his time to play (launching from here would hold the animation)
	/// </summary>
	private void Player_ThinkingBeginning() {
	}
	
	#endregion
	
	#region Public methods: UI
	/// <summary>
	/// For the UI: forces the AI to play its move immediately.
	/// </summary>
	public void DoMove()	{
        if (this.Stockfish && !this.stockfishInError)
        {
            try
            {
                // Stopping the search makes Stockfish report its current best move right away,
                // through the board-position handler.
                StockFish.Search.Signals.stop = true;
                Engine.Threads.main().notify_one();
            }
            catch (Exception)
            {
                this.stockfishInError = true;
                this.stockfishIsThinking = false;
            }
        }
        else
        {
            Game.PlayerToPlay.Brain.ForceImmediateMove();
        }
	}
	
	/// <summary>
	/// undo any movement. can be used with computer AI
	/// </summary>
	public int UndoMove() {
		int pieceIdCode = -1;
		// Undo needs at least one animated move and is blocked after the game has ended.
		if (this.count >= 1 && !this.endOfGame) {
			// the representation one will do in its next iteration...
			Game.UndoMove();
			// check to see if another piece need to be resurrected

			if (Game.MoveRedoList.Last.PieceCaptured != null)
				pieceIdCode = (int)Game.MoveRedoList.Last.PieceCaptured.IdentifierCode;
			// Undo is applied to the engine right away, and the animation is queued for Update.
			// The removed move comes from the redo list of the game.
			this.undoMoves.Add(Game.MoveRedoList.Last);
			this.undoMovesCount++;
			// but we update it here
			this.movesCount--;
			// Both the move list and the animation counter go back, so the move is not replayed
			// after the undo has been animated.
			this.moves.RemoveAt(this.movesCount);
			this.count--;
		}	
		// Returns the identifier code of the piece brought back, or -1 when none was captured or
		// the undo was refused.
		return pieceIdCode;
	}
	#endregion
	
	#region Accessors

	/// <summary>
	/// Square representations by square name.
	/// </summary>
	public Dictionary<string, GameObject> Squares {
		get { return squares; }
	}

	/// <summary>
	/// Piece representations by piece identifier.
	/// </summary>
	public Dictionary<Piece.PieceIdentifierCodes, GameObject> Pieces {
		get { return pieces; }
	}

	/// <summary>
	/// Returns the currently selected piece, or null if none is selected.
	/// </summary>
	public GameObject getSelectedPiece() {
		foreach (var pair in pieces) {
			if (pair.Value.GetComponent<PieceBehaviourScript>().Selected)
				return pair.Value;
		}
		return null;
	}

	/// <summary>
	/// In case a level scene is being loaded (for example, after the player has changed the level in the game control panel)
	/// all board gameobjects are initialized again.
	/// </summary>
	private void InitializeGameObjects() {
        // stockfish level
        if (this.resumed)
            this.SetStockFishLevel();

		this.endOfGame = false;
		this.count = 0;
		this.undoCount = 0;
		this.onMove = false;
		this.undoOnMove = false;
		this.roque = false;
		this.nbWhitePiecesCaptured = 0;
		this.nbBlackPiecesCaptured = 0;

        this.squares = new Dictionary<string, GameObject>();
        this.pieces = new Dictionary<Piece.PieceIdentifierCodes, GameObject>();

		if (this.reset) {
			// On reset every piece model is made visible, unmarked, rescaled, and promoted pawns
			// get their pawn mesh back.
			foreach(PiecesBehaviourScript aPieces in GetComponentsInChildren<PiecesBehaviourScript>()) {
				foreach (PieceBehaviourScript piece in aPieces.GetComponentsInChildren<PieceBehaviourScript> ()) {
					piece.GetComponent<Renderer> ().enabled = true;
					piece.InCheckMate = false;
					piece.InCheck = false;
					piece.Selected = false;
					piece.transform.localScale = new Vector3(0.9f, 0.8f, 0.9f);
					// check for promotion by changing the Representations meshes back to pawns
					if ((piece.Piece.Name == Piece.PieceNames.Pawn) && (!piece.tag.Contains ("Pawn"))) {
						piece.GetComponent<MeshFilter> ().mesh = this.meshPawn;
						piece.tag = "Pawn";
					}
				}
			}
		}

		// find pieces on the board
		for(int i = 0; i < 8; i++) {
			for(int j = 0; j < 8; j++) {
				Square square = Board.GetSquare(i, j);
				// Each square object must exist in the scene as "Square_" plus its square name, or
				// the next line fails.
				this.aSquare = GameObject.Find("Square_" + square.Name);

				this.aSquare.GetComponent <SquareBehaviourScript>().Square = square;
				this.aSquare.GetComponent <SquareBehaviourScript>().Selected = false;
				this.aSquare.GetComponent <SquareBehaviourScript>().Piece = null;
				
				// find pieces on the squares
				Piece piece = Board.GetPiece(i, j);
				if (piece != null) {
										
					FindPiece(piece.IdentifierCode);
				
					// link representations
					this.aSquare.GetComponent <SquareBehaviourScript>().Piece = this.aPiece; // square to piece
					this.aPiece.GetComponent <PieceBehaviourScript>().Square = this.aSquare; // piece to square
					this.aPiece.GetComponent <PieceBehaviourScript>().Piece = piece; // piece representation to piece

					// stock for further quick recovery
					this.pieces.Add(piece.IdentifierCode, this.aPiece);

					// reset any animation lost in the whole process
					if (this.reset)
						this.aPiece.GetComponent <PieceBehaviourScript>().MoveTo(this.aSquare, this.Jump, false);
				}
				this.squares.Add(square.Name, this.aSquare);
			}
		}
		
		// find captured pieces
		foreach(Piece piece in Game.PlayerBlack.CapturedEnemyPieces) {
			FindPiece(piece.IdentifierCode);
			// link representations
			this.aPiece.GetComponent <PieceBehaviourScript>().Piece = piece; // piece representation to piece
			// stock for further quick recovery
			this.pieces.Add(piece.IdentifierCode, this.aPiece);
		}
		foreach(Piece piece in Game.PlayerWhite.CapturedEnemyPieces) {
			FindPiece(piece.IdentifierCode);
			// link representations
			this.aPiece.GetComponent <PieceBehaviourScript>().Piece = piece; // piece representation to piece		
			// stock for further quick recovery
			this.pieces.Add(piece.IdentifierCode, this.aPiece);
		}
	}

    /// <summary>
    /// Make sure stockfish level is appropriate for the current game state
    /// </summary>
    public void SetStockFishLevel() {
        // Difficulty maps to skill by ceil(level*1.25): level 16 gives 20 and level 4 gives 5.
        // MultiPV is then 7 - floor(skill/5), giving 6 at skill 5 and 3 at skill 20, where 2 more
        // are taken off.
        this.stockFishLevel = Math.Ceiling(Game.DifficultyLevel * 1.25m);
        this.stockFishMultiPV = 7 - Math.Floor(this.stockFishLevel / 5);
        if (this.stockFishLevel == 20)
            this.stockFishMultiPV -= 2;

        if (this.Dummies) {
            // Dummy mode widens MultiPV and shrinks skill. At skill 5 MultiPV is 10 - 2 + 1 = 9
            // and skill becomes ceil(2) - 1 = 1. At skill 20 MultiPV is 10 - 8 + 1 - 2 = 1 and
            // skill becomes 7.
            this.stockFishMultiPV = 10 - (Math.Floor(this.stockFishLevel / 5) * 2) + (this.stockFishLevel % 5 == 0 ? 1 : 0);
            if (this.stockFishLevel == 20)
                this.stockFishMultiPV -= 2;
            this.stockFishLevel = Math.Ceiling(this.stockFishLevel * 0.4m) - 1;
            Engine.Options["Weakness"].setCurrentValue("true");
        } else {
            Engine.Options["Weakness"].setCurrentValue("false");
        }
        
        Engine.Options["Skill Level"].setCurrentValue(this.stockFishLevel.ToString());
        Engine.Options["MultiPV"].setCurrentValue(this.stockFishMultiPV.ToString());
    }
	
	/// <summary>
	/// Find a piece, using the Unity engine Find() method.
	/// Used for the first time when initializing the Board.
	/// </summary>
	/// <param name="code">
	/// A <see cref="Piece.PieceIdentifierCodes"/>
	/// </param>
	private void FindPiece(Piece.PieceIdentifierCodes code) {
		switch(code) {
                // The first white pieces found also supply the meshes used later for promotion and
                // for turning pieces back into pawns. The kings are kept for the check markers.
                case Piece.PieceIdentifierCodes.WhiteQueensRook: { this.aPiece = GameObject.Find("White_Rook_B"); this.meshRook = this.aPiece.GetComponent<MeshFilter>().mesh; break; }
                case Piece.PieceIdentifierCodes.WhiteQueensKnight: { this.aPiece = GameObject.Find("White_Knight_W"); this.meshKnight = this.aPiece.GetComponent<MeshFilter>().mesh; break; }
                case Piece.PieceIdentifierCodes.WhiteQueensBishop: { this.aPiece = GameObject.Find("White_Bishop_B"); this.meshBishop = this.aPiece.GetComponent<MeshFilter>().mesh; break; }
                case Piece.PieceIdentifierCodes.WhiteQueen: { this.aPiece = GameObject.Find("White_Queen_W"); this.meshQueen = this.aPiece.GetComponent<MeshFilter>().mesh; break; }
                case Piece.PieceIdentifierCodes.WhiteKing: { this.aPiece = GameObject.Find("White_King_B"); this.whiteKing = this.aPiece; break; }
                case Piece.PieceIdentifierCodes.WhiteKingsBishop: { this.aPiece = GameObject.Find("White_Bishop_W"); break; }
                case Piece.PieceIdentifierCodes.WhiteKingsKnight: { this.aPiece = GameObject.Find("White_Knight_B"); break; }
                case Piece.PieceIdentifierCodes.WhiteKingsRook: { this.aPiece = GameObject.Find("White_Rook_W"); break; }
                case Piece.PieceIdentifierCodes.WhitePawn1: { this.aPiece = GameObject.Find("White_Pawn_a"); this.meshPawn = this.aPiece.GetComponent<MeshFilter>().mesh; break; }
                case Piece.PieceIdentifierCodes.WhitePawn2: { this.aPiece = GameObject.Find("White_Pawn_b"); break; }
                case Piece.PieceIdentifierCodes.WhitePawn3: { this.aPiece = GameObject.Find("White_Pawn_c"); break; }
                case Piece.PieceIdentifierCodes.WhitePawn4: { this.aPiece = GameObject.Find("White_Pawn_d"); break; }
                case Piece.PieceIdentifierCodes.WhitePawn5: { this.aPiece = GameObject.Find("White_Pawn_e"); break; }
                case Piece.PieceIdentifierCodes.WhitePawn6: { this.aPiece = GameObject.Find("White_Pawn_f"); break; }
                case Piece.PieceIdentifierCodes.WhitePawn7: { this.aPiece = GameObject.Find("White_Pawn_g"); break; }
                case Piece.PieceIdentifierCodes.WhitePawn8: { this.aPiece = GameObject.Find("White_Pawn_h"); break; }
                
                case Piece.PieceIdentifierCodes.BlackPawn1: { this.aPiece = GameObject.Find("Black_Pawn_a"); break; }
                case Piece.PieceIdentifierCodes.BlackPawn2: { this.aPiece = GameObject.Find("Black_Pawn_b"); break; }
                case Piece.PieceIdentifierCodes.BlackPawn3: { this.aPiece = GameObject.Find("Black_Pawn_c"); break; }
                case Piece.PieceIdentifierCodes.BlackPawn4: { this.aPiece = GameObject.Find("Black_Pawn_d"); break; }
                case Piece.PieceIdentifierCodes.BlackPawn5: { this.aPiece = GameObject.Find("Black_Pawn_e"); break; }
                case Piece.PieceIdentifierCodes.BlackPawn6: { this.aPiece = GameObject.Find("Black_Pawn_f"); break; }
                case Piece.PieceIdentifierCodes.BlackPawn7: { this.aPiece = GameObject.Find("Black_Pawn_g"); break; }
                case Piece.PieceIdentifierCodes.BlackPawn8: { this.aPiece = GameObject.Find("Black_Pawn_h"); break; }
                case Piece.PieceIdentifierCodes.BlackQueensRook: { this.aPiece = GameObject.Find("Black_Rook_W"); break; }
                case Piece.PieceIdentifierCodes.BlackQueensKnight: { this.aPiece = GameObject.Find("Black_Knight_B"); break; }
                case Piece.PieceIdentifierCodes.BlackQueensBishop: { this.aPiece = GameObject.Find("Black_Bishop_W"); break; }
                case Piece.PieceIdentifierCodes.BlackQueen: { this.aPiece = GameObject.Find("Black_Queen_B"); break; }
                case Piece.PieceIdentifierCodes.BlackKing: { this.aPiece = GameObject.Find("Black_King_W"); this.blackKing = this.aPiece; break; }
                case Piece.PieceIdentifierCodes.BlackKingsBishop: { this.aPiece = GameObject.Find("Black_Bishop_B"); break; }
                case Piece.PieceIdentifierCodes.BlackKingsKnight: { this.aPiece = GameObject.Find("Black_Knight_W"); break; }
                case Piece.PieceIdentifierCodes.BlackKingsRook: { this.aPiece = GameObject.Find("Black_Rook_B"); break; }
		}
	}

	/// <summary>
	/// Initialize any new game logic.
	/// Should handle all sort of game changes including undos and redos, resets and route into the game time.
	/// </summary>
	/// <param name="difficultyLevel">
	/// A <see cref="System.Int32"/>
	/// </param>
	/// <param name="maximumSearchDepth">
	/// A <see cref="System.Int32"/>
	/// </param>
	/// <param name="enablePondering">
	/// A <see cref="System.Boolean"/>
	/// </param>
	/// <param name="clockMaxMoves">
	/// A <see cref="System.Int32"/>
	/// </param>
	/// <param name="clockTime">
	/// A <see cref="System.Int32"/>
	/// </param>
    /// <param name="playerWhite">
	/// A <see cref="Player.PlayerIntellegenceNames"/>
	/// </param>
    /// <param name="playerBlack">
	/// A <see cref="Player.PlayerIntellegenceNames"/>
	/// </param>
	private void StartGame(int difficultyLevel, int maximumSearchDepth, bool enablePondering, int clockMaxMoves, int clockTime, Player.PlayerIntellegenceNames playerWhite, Player.PlayerIntellegenceNames playerBlack) {
		// starts a new game with some defined parameters
		Game.DifficultyLevel = difficultyLevel;
		Game.EnablePondering = enablePondering;
		Game.ClockMaxMoves = clockMaxMoves;
		// The clock is given in minutes. There is no increment and no fixed time per move.
		Game.ClockTime = new TimeSpan(0, clockTime, 0); // minutes
		Game.ClockIncrementPerMove = new TimeSpan(0, 0, 0); // seconds
		Game.ClockFixedTimePerMove = new TimeSpan(0, 0, 0); // seconds
		Game.MaximumSearchDepth = maximumSearchDepth;
		Game.UseRandomOpeningMoves = true;
		Game.PlayerWhite.Intellegence = playerWhite;
		Game.PlayerBlack.Intellegence = playerBlack;
		// Send command to Game control
		Game.New();
		
		// reset animation movements
		this.movesCount = 0;
		this.moves.Clear();
		this.undoMovesCount = 0;
		this.undoMoves.Clear();

		// set game to play speed - 15
		foreach(PiecesBehaviourScript aPieces in GetComponentsInChildren<PiecesBehaviourScript>()) 
			aPieces.Speed = 15; 
	}
	
	private void StartGame(int difficultyLevel, Player.PlayerIntellegenceNames playerWhite, Player.PlayerIntellegenceNames playerBlack) {
		// default game parameters
		bool enablePondering = false;
		// Default clock: 120 moves over 2 minutes per level. Levels 9 to 12 get deeper searches,
		// and levels 13 to 16 get longer clocks and twice the level as depth.
		int movesPerClock = 120;
		int clockTime = difficultyLevel * 2;
		int maxSearchDepth = difficultyLevel;

		// exception for level system tweaks from default
		switch(difficultyLevel) {
			case 9: { maxSearchDepth = 12; break; }
			case 10: { maxSearchDepth = 15; break; }
			case 11: { maxSearchDepth = 19; break; }
			case 12: { maxSearchDepth = 22; break; }
			case 13: { clockTime = 30; maxSearchDepth = difficultyLevel * 2; break; }
			case 14: { clockTime = 50; maxSearchDepth = difficultyLevel * 2; break; }
			case 15: { clockTime = 80; maxSearchDepth = difficultyLevel * 2; break; }
			case 16: { clockTime = 120; maxSearchDepth = difficultyLevel * 2; break; }
		}

		this.StartGame(difficultyLevel, maxSearchDepth, enablePondering, movesPerClock, clockTime, playerWhite, playerBlack);
	}

	/// <summary>
	/// Set visibility state of captured pieces, how is the case
	/// </summary>
	/// <param name="set">
	/// A <see cref="System.Boolean"/>
	/// </param>
	public void ShowCapturedPieces(bool set) {
		showCapturedPieces = set;
		// can't unhide recap pieces because of consistency issue
		foreach (var pair in pieces) {
			PieceBehaviourScript behaviour = pair.Value.GetComponent<PieceBehaviourScript> ();
			// Only pieces out of play are hidden or shown. Pieces in play are left visible.
			if (!behaviour.Piece.IsInPlay)
				behaviour.GetComponent<Renderer> ().enabled = this.showCapturedPieces;
		}
	}
	
	/// <summary>
	/// Ends the game
	/// </summary>
	public void StopGame() {
		this.endOfGame = true;
	}

	/// <summary>
	/// Load old saved games to resume them
	/// </summary>
	public void ResumeGame() {
		this.endOfGame = false;
		// The game stays over if the loaded position already has either side checkmated or
		// stalemated.
		if (Game.PlayerBlack.Status == Player.PlayerStatusNames.InCheckMate || Game.PlayerBlack.Status == Player.PlayerStatusNames.InStalemate || Game.PlayerWhite.Status == Player.PlayerStatusNames.InCheckMate || Game.PlayerWhite.Status == Player.PlayerStatusNames.InStalemate) {
			this.endOfGame = true;
		}
	}
	#endregion
	
}
