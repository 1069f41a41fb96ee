/*
 * Shows playButton only while the JALVIRIOButton on the same object is highlighted, checked each
 * LateUpdate; the pointer handlers are empty. Play forwards to the parent MenuElementUGCLevel,
 * which decides whether to start or only select the level.
 */
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.EventSystems;

public class MenuElementUGCThumbnail : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
	private void Awake()
	{
		if (this.playButton)
		{
			this.playButton.SetActive(false);
		}
		this.jalvirioButton = base.GetComponent<JALVIRIOButton>();
	}

	private void LateUpdate()
	{
		if (this.playButton)
		{
			this.playButton.SetActive(this.jalvirioButton.IsHighlighted());
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
	}

	public void OnPointerExit(PointerEventData eventData)
	{
	}

	[SkipRename]
	public void Play()
	{
		base.GetComponentInParent<MenuElementUGCLevel>().Play();
	}

	public GameObject playButton;

	private JALVIRIOButton jalvirioButton;
}
