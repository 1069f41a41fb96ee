/*
 * Shows playButton only while the JALVIRIOButton on the same object is highlighted, checked each
 * LateUpdate; the pointer handlers are empty, so hover state comes only from that button. Add
 * forwards to the parent MenuElementTextureItem's ButtonAdd.
 */
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.EventSystems;

public class MenuElementTextureItemThumbnail : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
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
	public void Add()
	{
		base.GetComponentInParent<MenuElementTextureItem>().ButtonAdd();
	}

	public GameObject playButton;

	private JALVIRIOButton jalvirioButton;
}
