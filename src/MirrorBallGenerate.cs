/*
 * Holds normal-map generation settings and exposes a Create Normal Map command in the component's
 * context menu.
 */
using UnityEngine;

public class MirrorBallGenerate : MonoBehaviour
{
    public int gridSize = 10;
    public float randomAngle = 3f;
    public bool staggerLines = false;
    public string normalTexOutput = "Assets/_PaintTheTownRed/Content/Art/TempTest/MirrorBallNormal.png";
    public int textureSize = 2048;

    [ContextMenu("Create Normal Map")]
    void GenerateNormalMap()
    {

    }
}
