/*
 * Declares only data: constant asset folder paths for icon textures and proxy prefabs per
 * catalogue, serialized references to a renderer, a directional light and five catalogue
 * components, and a shared icon size.
 */
using UnityEngine;

public class LevelEditorIconGenerator : MonoBehaviour
{
	private const string PaintIconPath = "Assets/_PaintTheTownRed/Content/Art/LevelEditor/Icons/PaintMaterials/";

	private const string PropsIconPath = "Assets/_PaintTheTownRed/Content/Art/LevelEditor/Icons/Props/";

	private const string WeaponsIconPath = "Assets/_PaintTheTownRed/Content/Art/LevelEditor/Icons/Weapons/";

	private const string DoorsIconPath = "Assets/_PaintTheTownRed/Content/Art/LevelEditor/Icons/Doors/";

	private const string WeaponsProxyPath = "Assets/_PaintTheTownRed/Prefabs/LevelEditor/Proxies/Weapons/";

	private const string PropsProxyPath = "Assets/_PaintTheTownRed/Prefabs/LevelEditor/Proxies/Props/";

	private const string DoorsProxyPath = "Assets/_PaintTheTownRed/Prefabs/LevelEditor/Proxies/Doors/";

	public Renderer plane;

	public Light dirLight;

	public LevelEditorPaintMaterials paintMaterials;

	public LevelEditorProps props;

	public LevelEditorWeapons weapons;

	public LevelEditorCharacters characters;

	public LevelEditorDoors doors;

	/// <summary>
	/// Static, so one value is shared by every instance and is not set per component in the
	/// inspector.
	/// </summary>
	public static int IconSize = 128;
}
