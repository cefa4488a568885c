using UnityEngine;

/// <summary>
/// The cameras of the scene. White and black views alternate, so that an odd difference between
/// two names is a change of colour (see PiecesFactory.CurrentCamera).
/// </summary>
public class CameraBehaviourScript : MonoBehaviour
{
    public enum CameraNames
    {
        White_Camera,
        Black_Camera,
        White_Camera_Ortho,
        Black_Camera_Ortho,
        White_Top_Camera_Perspec,
        Black_Top_Camera_Perspec,
        White_Top_Camera_Ortho,
        Black_Top_Camera_Ortho
    }
}
