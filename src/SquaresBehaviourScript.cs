/*
 * Holds the four highlight materials, a white and a black variant for selected and for forbidden
 * squares, that each child square reads when it is marked. Squares read the public fields
 * directly; the properties give the same access.
 */
using UnityEngine;

public class SquaresBehaviourScript : MonoBehaviour
{
    public Material matWhiteSelected;
    public Material matBlackSelected;
    public Material matWhiteForbiden;
    public Material matBlackForbiden;

    public Material MatWhiteSelected
    {
        get
        {
            return matWhiteSelected;
        }
        set
        {
            matWhiteSelected = value;
        }
    }

    public Material MatBlackSelected
    {
        get
        {
            return matBlackSelected;
        }
        set
        {
            matBlackSelected = value;
        }
    }


    public Material MatWhiteForbiden
    {
        get
        {
            return matWhiteForbiden;
        }
        set
        {
            matWhiteForbiden = value;
        }
    }


    public Material MatBlackForbiden
    {
        get
        {
            return matBlackForbiden;
        }
        set
        {
            matBlackForbiden = value;
        }
    }
}
