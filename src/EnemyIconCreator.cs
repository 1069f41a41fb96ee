/*
 * Calls VoxelElement.InitGlobals on Awake, and declares icon, capture and atlas sizes, a
 * replacement material and an atlas file path.
 */
using UnityEngine;

public class EnemyIconCreator : MonoBehaviour
{
  public const int IconSize = 1024;
  public const int CaptureSize = 2048;
  public const int AtlasSize = 8192;

  public Material replaceMaterial;

  private const string AtlasPath = "Assets/_PaintTheTownRed/Content/Art/UI/Beneath/";
  private const string AtlasFile = AtlasPath + "EnemyIcons.png";

  private void Awake()
  {
    VoxelElement.InitGlobals();
  }
}
