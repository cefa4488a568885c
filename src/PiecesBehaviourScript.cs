/*
 * Holds state shared by all pieces beneath this object: the highlight materials, the move and
 * check sounds, the animation speed, and two events that pieces raise through the Send methods
 * when a move starts and when it ends. Pieces find it with GetComponentInParent.
 */
using UnityEngine;

public class PiecesBehaviourScript : MonoBehaviour
{
    public Material matSelected;
    public Material matCheck;
    public Material matCapturable;
    public AudioClip moveAudio;
    public AudioClip checkAudio;
    /// <summary>
    /// Multiplies elapsed time in the piece animation; at 100 or more, pieces ignore touches and
    /// InCheck plays no sound.
    /// </summary>
    public int speed = 100;

    private AudioSource audio;

    //////////////////////////////////////
    public delegate void GameEvent();
    public event GameEvent PiecePositionChanged;
    public event GameEvent PieceOnMove;
    //////////////////////////////////////
    public void SendPiecePositionChangeEvent()
    {
        PiecePositionChanged();
    }

    public void SendPieceOnMoveEvent()
    {
        PieceOnMove();
    }
    //////////////////////////////////////

    void Awake()
    {
        audio = GetComponent<AudioSource>();
    }

    public AudioSource Audio
    {
        get
        {
            return audio;
        }
    }

    public int Speed
    {
        get
        {
            return speed;
        }
        set
        {
            speed = value;
        }
    }

    public Material MatSelected
    {
        get
        {
            return matSelected;
        }
    }

    public Material MatCheck
    {
        get
        {
            return matCheck;
        }
    }

    public Material MatCapturable
    {
        get
        {
            return matCapturable;
        }
    }
}
