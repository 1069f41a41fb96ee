/*
 * Shows a user-made level's name, and its creator's name below it, on the level UI. Outside UGC
 * levels, both labels and this component are destroyed.
 */
using UnityEngine;
using TMPro;

public class UGCLevelUIInfo : MonoBehaviour
{
	public TextMeshProUGUI levelName;
	public TextMeshProUGUI levelCreator;

	private void Awake()
	{
		if(!GameManager.IsUGC)
		{
			Destroy(levelName.gameObject);
			Destroy(levelCreator.gameObject);
			Destroy(this);
			return;
		}

		levelName.gameObject.SetActive(true);
		levelName.text = LevelEditor.LoadingLevelName;
		// This forces the mesh to update so preferredHeight reflects the new name before it is
		// used below.
		levelName.ForceMeshUpdate();

		if(!string.IsNullOrEmpty(LevelEditor.LoadingLevelCreator))
		{
			levelCreator.gameObject.SetActive(true);
		
			Vector2 pos = levelCreator.rectTransform.anchoredPosition;
			// This places the creator label directly under the name, whatever the name's height.
			pos.y = levelName.rectTransform.anchoredPosition.y - levelName.preferredHeight;
			levelCreator.GetComponent<RectTransform>().anchoredPosition = pos;

			levelCreator.text = "by " + LevelEditor.LoadingLevelCreator;
		}
	}
}
