/*
 * Shows one custom-texture slot, identified by index and isHead, which displays a texture or a
 * plus placeholder. The add and minus buttons pass the slot to the first CustomTextureMenu found
 * in the scene to Load or Unload. Update shows the slot at full alpha only while the pointer is
 * inside and no controller has focus, and at half alpha otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MenuElementTextureItem : FinalMenuElement, IPointerEnterHandler, IPointerExitHandler
{
    public GameObject plus;
    public GameObject minus;

    public int index;
    public bool isHead;

    RawImage image;

    /// <summary>
    /// A transparent white hides the RawImage while the slot is empty without disabling it.
    /// </summary>
    static Color NoAlpha = new Color(1f, 1f, 1f, 0f);
    static Color Alpha = new Color(1f, 1f, 1f, 1f);

    CanvasGroup canvasGroup;
    void OnEnable()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0.5f;
        image = GetComponentInChildren<RawImage>();
        // Each enable starts the slot empty, with plus shown, until the menu supplies a texture.
        SetTexture(null);
    }


    void Update()
    {
        // Under controller focus the pointer state is ignored and the slot stays at 0.5.
        float targetAlpha = !InputSystem.ControllerFocused && pointerInside ? 1f : 0.5f;
        if (targetAlpha != canvasGroup.alpha)
        {
            canvasGroup.alpha = targetAlpha;
        }
    }

    public void SetTexture(Texture2D tex)
    {
        image.color = (tex == null) ? NoAlpha : Alpha;
        image.texture = tex;

        plus.SetActive(tex == null);
        minus.SetActive(tex != null);
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonAdd()
    {
        // FindObjectOfType searches the scene on every press and uses the first CustomTextureMenu
        // it finds.
        FindObjectOfType<CustomTextureMenu>().Load(index, isHead);
    }
    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonMinus()
    {
        FindObjectOfType<CustomTextureMenu>().Unload(index, isHead);
    }


    bool pointerInside;
    public void OnPointerEnter(PointerEventData eventData)
    {
        pointerInside = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        pointerInside = false;
    }
}
