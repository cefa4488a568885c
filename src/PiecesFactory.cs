/*
 * Creates one colour's pieces from prefabs, places them on their starting squares and lets the
 * mesh set be swapped later. IDs 0–7 and 16–23 are back-rank pieces and the other IDs pawns, with
 * the white flag choosing the lower or the upper half; the pieces dictionary maps each ID to its
 * object for SetMesh and AdjustRotation. Mesh set 4 turns some pieces by 180°, and
 * isAlreadyAdjusted together with currentCamera records the orientation, so SetMesh and the
 * CurrentCamera setter turn each piece only once per change.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ChessEngine.Model;

public class PiecesFactory : MonoBehaviour
{
    /// <summary>
    /// One prefab per piece kind; each piece is cloned from one of these and then given its mesh
    /// from the current set.
    /// </summary>
    [Serializable()]
    public class PiecePrefabs
    {
        public GameObject pawn;
        public GameObject rook;
        public GameObject knight;
        public GameObject bishop;
        public GameObject queen;
        public GameObject king;
    }

    /// <summary>
    /// A selectable mesh set; its materials are applied only for set 4, while the other sets share
    /// the factory's material array.
    /// </summary>
    [Serializable()]
    public class PieceMeshs
    {
        public Mesh pawn;
        public Mesh rook;
        public Mesh knight;
        public Mesh bishop;
        public Mesh queen;
        public Mesh king;
        public Material[] materials;
    }

    public PiecePrefabs piecePrefabs;
    public Material[] material;
    public PieceMeshs[] meshs;
    /// <summary>
    /// Index into meshs of the set in use; SetMesh does not check its range, while NextMesh and
    /// SwitchMesh do.
    /// </summary>
    public int meshID;

    /// <summary>
    /// Rebuilt by each BuildPieces call and filled only with this factory's colour.
    /// </summary>
    private Dictionary<Piece.PieceIdentifierCodes, GameObject> pieces;
    public bool white = true;
    CameraBehaviourScript.CameraNames currentCamera = CameraBehaviourScript.CameraNames.White_Camera;
    /// <summary>
    /// True while pieces have the orientation for a set other than 4; false once set 4's turn has
    /// been applied.
    /// </summary>
    private bool isAlreadyAdjusted = true;

    void Awake()
    {
        BuildPieces();
    }

    /// <summary>
    /// Instantiates this colour's pieces with x from -7 to 7 in steps of 2, y at -7 or 7 for back
    /// ranks and -5 or 5 for pawns; each is named from side, kind and nameSuffix[pieceID] and given
    /// the current set's mesh.
    /// </summary>
    public void BuildPieces()
    {
        int start;
        int end;
        if (white)
        {
            start = 0;
            end = ChessConstants.COUNT_PIECES_PER_PLAYER;
        }
        else
        {
            start = ChessConstants.COUNT_PIECES_PER_PLAYER;
            end = ChessConstants.COUNT_PIECES_PER_PLAYER * 2;
        }

        string side = white ? "White_" : "Black_";
        string[] nameSuffix = { "_B", "_W", "_B", "_W", "_B", "_W", "_B", "_W", "_a", "_b", "_c", "_d", "_e", "_f", "_g", "_h", "_W", "_B", "_W", "_B", "_W", "_B", "_W", "_B", "_a", "_b", "_c", "_d", "_e", "_f", "_g", "_h" };
        pieces = new Dictionary<Piece.PieceIdentifierCodes, GameObject>();

        for (int pieceID = start; pieceID < end; pieceID++)
        {
            float x, y;

            // Back-rank IDs for either colour.
            if (pieceID<8 || (pieceID>15 && pieceID<24))
            {
                if (pieceID < 16)
                {
                    x = -7;
                    y = -7;
                }
                else
                {
                    x = -7;
                    y = 7;
                }

                // Mirror pieces reuse a partner's code through goto after adding their own offset:
                // 7 adds 14 and jumps to 0, giving x = 7; 6 adds 10 and the knight case adds 2,
                // giving 5; 5 adds 6 and the bishop case adds 4, giving 3. The queen ends at -1
                // and the king at 1.
                switch (pieceID)
                {
                    case 0:
                    case 16:
                        pieces[(Piece.PieceIdentifierCodes)pieceID] = Instantiate(piecePrefabs.rook);
                        pieces[(Piece.PieceIdentifierCodes)pieceID].transform.position = new Vector3(x, 0, y);
                        pieces[(Piece.PieceIdentifierCodes)pieceID].name = side + "Rook" + nameSuffix[pieceID];
                        pieces[(Piece.PieceIdentifierCodes)pieceID].GetComponent<MeshFilter>().mesh = meshs[meshID].rook;
                        break;
                    case 7:
                    case 23:
                        x = x + 14;
                        goto case 0;                    
                    case 1:
                    case 17:
                        x = x + 2;
                        pieces[(Piece.PieceIdentifierCodes)pieceID] = Instantiate(piecePrefabs.knight);
                        pieces[(Piece.PieceIdentifierCodes)pieceID].transform.position = new Vector3(x, 0, y);
                        pieces[(Piece.PieceIdentifierCodes)pieceID].name = side + "Knight" + nameSuffix[pieceID];
                        pieces[(Piece.PieceIdentifierCodes)pieceID].GetComponent<MeshFilter>().mesh = meshs[meshID].knight;
                        break;
                    case 6:
                    case 22:
                        x = x + 10;
                        goto case 1;
                    case 2:
                    case 18:
                        x = x + 4;
                        pieces[(Piece.PieceIdentifierCodes)pieceID] = Instantiate(piecePrefabs.bishop);
                        pieces[(Piece.PieceIdentifierCodes)pieceID].transform.position = new Vector3(x, 0, y);
                        pieces[(Piece.PieceIdentifierCodes)pieceID].name = side + "Bishop" + nameSuffix[pieceID];
                        pieces[(Piece.PieceIdentifierCodes)pieceID].GetComponent<MeshFilter>().mesh = meshs[meshID].bishop;
                        break;
                    case 5:
                    case 21:
                        x = x + 6;
                        goto case 2;                    
                    case 3:
                    case 19:
                        x = x + 6;
                        pieces[(Piece.PieceIdentifierCodes)pieceID] = Instantiate(piecePrefabs.queen);
                        pieces[(Piece.PieceIdentifierCodes)pieceID].transform.position = new Vector3(x, 0, y);
                        pieces[(Piece.PieceIdentifierCodes)pieceID].name = side + "Queen" + nameSuffix[pieceID];
                        pieces[(Piece.PieceIdentifierCodes)pieceID].GetComponent<MeshFilter>().mesh = meshs[meshID].queen;
                        break;
                    case 4:
                    case 20:
                        x = x + 8;
                        pieces[(Piece.PieceIdentifierCodes)pieceID] = Instantiate(piecePrefabs.king);
                        pieces[(Piece.PieceIdentifierCodes)pieceID].transform.position = new Vector3(x, 0, y);
                        pieces[(Piece.PieceIdentifierCodes)pieceID].name = side + "King" + nameSuffix[pieceID];
                        pieces[(Piece.PieceIdentifierCodes)pieceID].GetComponent<MeshFilter>().mesh = meshs[meshID].king;
                        break;
                }

            }
            else
            {

                // Pawns: ID 8 gives x = -7 + 2·0 = -7 and ID 15 gives -7 + 2·7 = 7; IDs 24 to 31
                // repeat this on y = 5.
                if (pieceID < 16)
                {
                    x = -7 + 2 * (pieceID - 8);
                    y = -5;
                }
                else
                {
                    x = -7 + 2 * (pieceID - 24);
                    y = 5;
                }
                pieces[(Piece.PieceIdentifierCodes)pieceID] = Instantiate(piecePrefabs.pawn);
                pieces[(Piece.PieceIdentifierCodes)pieceID].transform.position = new Vector3(x, 0, y);
                pieces[(Piece.PieceIdentifierCodes)pieceID].name = side + "Pawn" + nameSuffix[pieceID];
                pieces[(Piece.PieceIdentifierCodes)pieceID].GetComponent<MeshFilter>().mesh = meshs[meshID].pawn;

            }
            // Each piece is parented under the factory and takes its static flag and layer.
            pieces[(Piece.PieceIdentifierCodes)pieceID].transform.parent = transform;
            pieces[(Piece.PieceIdentifierCodes)pieceID].isStatic = gameObject.isStatic;
            pieces[(Piece.PieceIdentifierCodes)pieceID].layer = gameObject.layer;
        }
    }

    /// <summary>
    /// Steps to the next set, wrapping to 0 after the last.
    /// </summary>
    public void NextMesh()
    {
        SetMesh(meshID+1 < meshs.Length? meshID + 1: 0);
    }

    /// <summary>
    /// Out-of-range IDs fall back to set 0.
    /// </summary>
    public void SwitchMesh(int id)
    {
        SetMesh(id < meshs.Length && id >= 0? id:0);
    }

    /// <summary>
    /// Reassigns meshes by the same ID grouping as BuildPieces, then applies the chosen set's
    /// materials, colliders and orientation. The turn is applied only on entering set 4 with
    /// isAlreadyAdjusted true and undone only on leaving it with the flag false. Example with a
    /// white camera: set 0 to 4 turns black IDs, 4 to 4 turns nothing, and 4 to 0 turns them back.
    /// </summary>
    public void SetMesh(int id)
    {
        meshID = id;
        int start;
        int end;
        if (white)
        {
            start = 0;
            end = ChessConstants.COUNT_PIECES_PER_PLAYER;
        }
        else
        {
            start = ChessConstants.COUNT_PIECES_PER_PLAYER;
            end = ChessConstants.COUNT_PIECES_PER_PLAYER * 2;
        }

        for (int pieceID = start; pieceID < end; pieceID++)
        {
            if (pieceID < 8 || (pieceID > 15 && pieceID < 24))
            {
                switch (pieceID)
                {
                    case 0:
                    case 7:
                    case 16:
                    case 23:
                        pieces[(Piece.PieceIdentifierCodes)pieceID].GetComponent<MeshFilter>().mesh = meshs[meshID].rook;
                        break;
                    case 1:
                    case 6:
                    case 17:
                    case 22:
                        pieces[(Piece.PieceIdentifierCodes)pieceID].GetComponent<MeshFilter>().mesh = meshs[meshID].knight;
                        break;
                    case 2:
                    case 5:
                    case 18:
                    case 21:
                        pieces[(Piece.PieceIdentifierCodes)pieceID].GetComponent<MeshFilter>().mesh = meshs[meshID].bishop;
                        break;
                    case 3:
                    case 19:
                        pieces[(Piece.PieceIdentifierCodes)pieceID].GetComponent<MeshFilter>().mesh = meshs[meshID].queen;
                        break;
                    case 4:
                    case 20:
                        pieces[(Piece.PieceIdentifierCodes)pieceID].GetComponent<MeshFilter>().mesh = meshs[meshID].king;
                        break;
                }

            }
            else
            {
                pieces[(Piece.PieceIdentifierCodes)pieceID].GetComponent<MeshFilter>().mesh = meshs[meshID].pawn;
            }

            // Mesh set 4 uses its own materials and a box collider. Pieces of the colour opposite
            // the current camera side are turned 180° to face it, unless set 4 has already turned
            // them.
            if (meshID == 4)
            {
                pieces[(Piece.PieceIdentifierCodes)pieceID].GetComponent<PieceBehaviourScript>().SetMaterial(meshs[meshID].materials);
                // IDs of COUNT_PIECES_PER_PLAYER and above are black and turn under any of the
                // four white cameras; IDs below it are white and turn under any of the four black
                // cameras.
                if(isAlreadyAdjusted && (((currentCamera == CameraBehaviourScript.CameraNames.White_Camera || currentCamera == CameraBehaviourScript.CameraNames.White_Camera_Ortho || currentCamera == CameraBehaviourScript.CameraNames.White_Top_Camera_Perspec || currentCamera == CameraBehaviourScript.CameraNames.White_Top_Camera_Ortho) && (pieceID > ChessConstants.COUNT_PIECES_PER_PLAYER - 1)) ||
                    ((currentCamera == CameraBehaviourScript.CameraNames.Black_Camera || currentCamera == CameraBehaviourScript.CameraNames.Black_Camera_Ortho || currentCamera == CameraBehaviourScript.CameraNames.Black_Top_Camera_Perspec || currentCamera == CameraBehaviourScript.CameraNames.Black_Top_Camera_Ortho) && (pieceID < ChessConstants.COUNT_PIECES_PER_PLAYER))
                    ))
                    pieces[(Piece.PieceIdentifierCodes)pieceID].transform.Rotate(new Vector3(0, 180, 0));

                // Exactly one collider is enabled: the box for set 4, the capsule for every other
                // set.
                pieces[(Piece.PieceIdentifierCodes)pieceID].GetComponent<BoxCollider>().enabled = true;
                pieces[(Piece.PieceIdentifierCodes)pieceID].GetComponent<CapsuleCollider>().enabled = false;
            }
            else
            {
                pieces[(Piece.PieceIdentifierCodes)pieceID].GetComponent<PieceBehaviourScript>().SetMaterial(material);

                // Undoes the set-4 turn when leaving set 4, using the same colour test.
                if ((!isAlreadyAdjusted) && ((((currentCamera == CameraBehaviourScript.CameraNames.White_Camera || currentCamera == CameraBehaviourScript.CameraNames.White_Camera_Ortho || currentCamera == CameraBehaviourScript.CameraNames.White_Top_Camera_Perspec || currentCamera == CameraBehaviourScript.CameraNames.White_Top_Camera_Ortho) && (pieceID > ChessConstants.COUNT_PIECES_PER_PLAYER - 1)) ||
                    ((currentCamera == CameraBehaviourScript.CameraNames.Black_Camera || currentCamera == CameraBehaviourScript.CameraNames.Black_Camera_Ortho || currentCamera == CameraBehaviourScript.CameraNames.Black_Top_Camera_Perspec || currentCamera == CameraBehaviourScript.CameraNames.Black_Top_Camera_Ortho) && (pieceID < ChessConstants.COUNT_PIECES_PER_PLAYER))
                    )))
                    pieces[(Piece.PieceIdentifierCodes)pieceID].transform.Rotate(new Vector3(0, 180, 0));

                pieces[(Piece.PieceIdentifierCodes)pieceID].GetComponent<CapsuleCollider>().enabled = true;
                pieces[(Piece.PieceIdentifierCodes)pieceID].GetComponent<BoxCollider>().enabled = false;
            }
        }

        // Records the orientation for the next SetMesh or AdjustRotation.
        if (meshID == 4)
            isAlreadyAdjusted = false;
        else
            isAlreadyAdjusted = true;

    }

    /// <summary>
    /// A difference of 1 or 3 between the old and new enum values counts as a change of side, while
    /// 2 does not; AdjustRotation runs before the new value is stored.
    /// </summary>
    public CameraBehaviourScript.CameraNames CurrentCamera
    {
        get
        {
            return currentCamera;
        }
        set
        {
            // the pieces are only flipped when the color between the cameras changes
            if (Math.Abs(currentCamera - value) % 2 == 1)
            {
                AdjustRotation();
            }

            currentCamera = value;
        }
    }

    /// <summary>
    /// Stores the camera without turning any piece, unlike the CurrentCamera setter.
    /// </summary>
    public void SetCurrentCamera(CameraBehaviourScript.CameraNames value)
    {
        currentCamera = value;
    }

    /// <summary>
    /// Under set 4, turns all of this factory's pieces by 180°; since a factory holds one colour,
    /// the turned and unturned colours swap along with the camera side. Under other sets nothing
    /// turns.
    /// </summary>
    private void AdjustRotation()
    {
        if (meshID == 4)
        {
            int start;
            int end;
            if (white)
            {
                start = 0;
                end = ChessConstants.COUNT_PIECES_PER_PLAYER;
            }
            else
            {
                start = ChessConstants.COUNT_PIECES_PER_PLAYER;
                end = ChessConstants.COUNT_PIECES_PER_PLAYER * 2;
            }

            for (int pieceID = start; pieceID < end; pieceID++)
            {
                pieces[(Piece.PieceIdentifierCodes)pieceID].transform.Rotate(new Vector3(0, 180, 0));
            }
            isAlreadyAdjusted = false;
        }
        else
            isAlreadyAdjusted = true;
    }
}
