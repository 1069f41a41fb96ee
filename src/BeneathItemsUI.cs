/*
 * Fills a row of icon images with the items the player holds, in item-number order. Each icon's
 * tooltip is set to the item's name and description, and the slots left over are cleared.
 */
using UnityEngine;
using UnityEngine.UI;

public class BeneathItemsUI : MonoBehaviour 
{
  public Image[] iconImages;
  
  private CanvasGroup canvasGroup;

  public static BeneathItemsUI Instance;

  private void Awake()
  {
    Instance = this;
    canvasGroup = GetComponent<CanvasGroup>();
  }
  private void OnDestroy()
  {
    Instance = null;
  }

  private void Start()
  {
    canvasGroup.alpha = GameManager.IsBeneath ? 1 : 0;
    canvasGroup.gameObject.SetActive(GameManager.IsBeneath);
    UpdateIcons();
  }

  public void UpdateIcons()
  {
    int iconIndex = 0;
    int itemsLength = 50;
    PTTRPlayer player = CharacterManager.player;
    // Item numbers 0 to 49 are checked, and owned items are packed into consecutive slots, so
    // iconImages needs one slot for each owned item.
    for (int i = 0; i < itemsLength; ++i)
    {
      bool hasItem = player.HasItem((Beneath.Item)i);
      if (hasItem)
      {
        iconImages[iconIndex].sprite = EntityManager.Instance.itemInfos[i].itemSprite;
        iconImages[iconIndex].enabled = true;
        iconImages[iconIndex].GetComponent<FinalMenuNeedsTip>().tip = EntityManager.Instance.itemInfos[i].name + "\n" + EntityManager.Instance.itemInfos[i].description;
        ++iconIndex;
      }
    }

    // Every slot after the last owned item loses its sprite and is hidden.
    int iconsLength = iconImages.Length;
    for (; iconIndex < iconsLength; ++iconIndex)
    {
      iconImages[iconIndex].sprite = null;
      iconImages[iconIndex].enabled = false;
    }
  }
}
