/*
 * Shows the footprint plane for a room or platform being dragged out in the level editor. It sizes
 * the plane from two corner points and swaps its material to show whether that placement is
 * allowed.
 */
using UnityEngine;

public class LevelEditorRoomPlacer : MonoBehaviour {

	public Renderer planeRenderer;
	public Material invalidMaterial;
	public Material validMaterial;

	[System.NonSerialized]
	public Vector3 min, max;

	void Start () {
		Valid ();
	}

	public void Valid () {
		planeRenderer.sharedMaterial = validMaterial;
	}

	public void Invalid () {
		planeRenderer.sharedMaterial = invalidMaterial;
	}

	/// <summary>
	/// Orders the corners so min holds the smaller x and z; the box is 4 units tall from start.y.
	/// Returns true only when both sides reach the minimum (1 for rooms, 0.25 for platforms) and,
	/// for rooms, the box touches no other room. Example: start (3,0,5), end (1,0,5.5) gives width
	/// 2 but depth 0.5, so it is too small. The plane is moved and scaled even when invalid, so the
	/// rejected area stays visible.
	/// </summary>
	public bool Set (Vector3 start, Vector3 end, bool creating = true, bool isPlatform = false) {
		bool valid = false;

		min = new Vector3 (Mathf.Min (start.x, end.x), start.y, Mathf.Min (start.z, end.z));
		max = new Vector3 (Mathf.Max (start.x, end.x), start.y + 4f, Mathf.Max (start.z, end.z));

		bool tooSmall = false;
		if ((max.x - min.x) < (isPlatform ? 0.25f : 1f) || (max.z - min.z) < (isPlatform ? 0.25f : 1f)) {
			if (creating) {
				LevelEditorUI.WarningText (isPlatform ? "Platform must be created larger" : "Room must be created larger");
			}

			tooSmall = true;
		}

		transform.position = min;
		transform.localScale = new Vector3 (max.x - min.x, 1f, max.z - min.z);

		if (tooSmall || (!isPlatform && LevelEditor.Instance.DoesBoxIntersectARoom (min, max, true))) {
			if (!tooSmall) {
				LevelEditorUI.WarningText ("Room cannot intersect another room");
			}
			Invalid ();
		} else {
			Valid ();
			valid = true;
		}

		return valid;
	}

	public void Show () {
		planeRenderer.enabled = true;
	}

	public void Hide () {
		planeRenderer.enabled = false;
	}

}
