/*
 * Holds only constants for weapon icons and a replacement material. Each icon is 1024 pixels and
 * is captured at 2048, and an 8192 atlas fits 8 icons per side.
 */
using UnityEngine;

public class WeaponIconCreator : MonoBehaviour
{
    public const int IconSize = 1024;
    public const int CaptureSize = IconSize * 2;
    public const int AtlasSize = 8192;
    
    private const string AtlasPath = "Assets/_PaintTheTownRed/Content/Art/UI/Beneath/WeaponIcons/";
    private const string AtlasFile = "Assets/_PaintTheTownRed/Content/Art/UI/Beneath/WeaponIcons/WeaponIcons.png";
     
    public Material replaceMaterial;
}
