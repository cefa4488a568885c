/*
 * Builds the scene, runs one frame and takes the one black piece factory, then checks its sixteen
 * pieces' starting squares. It then steps that factory through its mesh sets. Set 4 is expected to
 * use its own materials, a box collider and a 180-degree turn. NextMesh from set 4 is expected to
 * give set 0, with the shared material, a capsule collider and no turn. Camera changes and an
 * out-of-range SwitchMesh are then checked to leave the pieces at 0 degrees and meshID at 0.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Job 16: the piece sets that PiecesFactory builds and swaps.
/// </summary>
public class PiecesFactoryTests
{
    [Fact]
    public void PieceSetsAreBuiltAndSetFourTurnsTheFarSide()
    {
        ChessManager manager = Scene.Build();
        Host.Frame();
        // Single throws unless exactly one factory has white false, so this also checks that there
        // is only one black set.
        PiecesFactory black = manager.GetComponentsInChildren<PiecesFactory>().Single(f => !f.white);
        PieceBehaviourScript[] pieces = black.GetComponentsInChildren<PieceBehaviourScript>();
        Assert.Equal(16, pieces.Length);
        Assert.Equal(new Vector3(-7, 0, 7), GameObject.Find("Black_Rook_W").transform.position);
        Assert.Equal(new Vector3(1, 0, 7), GameObject.Find("Black_King_W").transform.position);
        Assert.Equal(new Vector3(7, 0, 5), GameObject.Find("Black_Pawn_h").transform.position);
        GameObject queen = GameObject.Find("Black_Queen_B");

        black.SetMesh(4);
        Assert.Equal("Queen4", queen.GetComponent<MeshFilter>().mesh.name);
        Assert.Same(black.meshs[4].materials, queen.GetComponent<Renderer>().sharedMaterials);
        Assert.All(pieces, p => Assert.Equal(180, p.transform.eulerAngles.y));
        Assert.True(queen.GetComponent<BoxCollider>().enabled);
        Assert.False(queen.GetComponent<CapsuleCollider>().enabled);
        // A second SetMesh(4) must keep 180, so the turn is set rather than added; adding would
        // give 180 + 180 = 360, read back as 0.
        black.SetMesh(4);
        Assert.All(pieces, p => Assert.Equal(180, p.transform.eulerAngles.y));

        black.NextMesh();
        Assert.Equal("Queen0", queen.GetComponent<MeshFilter>().mesh.name);
        Assert.Same(black.material, queen.GetComponent<Renderer>().sharedMaterials);
        Assert.All(pieces, p => Assert.Equal(0, p.transform.eulerAngles.y));
        Assert.True(queen.GetComponent<CapsuleCollider>().enabled);
        Assert.False(queen.GetComponent<BoxCollider>().enabled);

        // Unlike SetMesh(4) above, SwitchMesh(4) followed by these camera changes is expected to
        // leave every piece at 0 degrees.
        black.SwitchMesh(4);
        black.CurrentCamera = CameraBehaviourScript.CameraNames.Black_Camera;
        Assert.All(pieces, p => Assert.Equal(0, p.transform.eulerAngles.y));
        black.CurrentCamera = CameraBehaviourScript.CameraNames.Black_Top_Camera_Ortho;
        black.SetCurrentCamera(CameraBehaviourScript.CameraNames.White_Camera);
        Assert.All(pieces, p => Assert.Equal(0, p.transform.eulerAngles.y));
        // With 99 past the last set, meshID is expected to end at 0.
        black.SwitchMesh(99);
        Assert.Equal(0, black.meshID);
    }
}
