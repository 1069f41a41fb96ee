/*
 * Shows the player's stored-weapon sprite in a UI image during Beneath runs, with a helper image
 * beside it while a controller has focus. Each LateUpdate compares the showing flag with the
 * player's stored-weapon state, or acts when UpdateSprite has set forceUpdate. On a new sprite it
 * rescales the image against a 192-unit standard size, and large sprites also get an outline and a
 * small upward lift.
 */
using UnityEngine;
using UnityEngine.UI;

public class BeneathHeldWeaponUI : MonoBehaviour
{
  public Image image;

  private Outline imageOutline;
  private RectTransform imageTransform;
  private Vector3 imageLocalPosition;

  public bool showing;
  private PTTRPlayer player;

  private bool forceUpdate;

  private Sprite currentSprite;

  public float yOffsetMod = 0.1f;

  public Image helperImage;
  private bool showingHelper;

  public static BeneathHeldWeaponUI Instance;

  private void Awake()
  {
    Instance = this;
    helperImage.enabled = false;
  }
  private void OnDestroy()
  {
    Instance = null;
  }

  private void Start()
  {
    player = CharacterManager.player;
    image.enabled = false;
    imageOutline = image.GetComponent<Outline>();
    imageTransform = image.GetComponent<RectTransform>();
    // The starting local position is kept so that the lift for large weapons is applied from it
    // each time rather than stacking.
    imageLocalPosition = imageTransform.localPosition;

    // With the component disabled outside Beneath, LateUpdate never runs and the image stays off.
    if (!GameManager.IsBeneath)
      enabled = false;
  }

  private const float StandardSpriteSize = 192;
  private const float maxSizeMod = 1.4f;
  private const float addOutlineSizeMod = 1.25f;

  private void LateUpdate()
  {
    if (forceUpdate || showing != player.HasStoredWeapon())
    {
      forceUpdate = false;
      showing = !showing;

      // new weapon
      if (showing && player.HasStoredWeapon())
      {
        Sprite newSprite = player.GetStoredWeaponSprite();
        // Resizing only happens when the sprite differs from the cached one.
        if (newSprite != currentSprite)
        {
          currentSprite = newSprite;
          image.sprite = newSprite;

          Rect rect = image.sprite.rect;
          float width = rect.width;
          float height = rect.height;

          // Example: a 384 by 192 sprite gives sizeMod 2, so it is outlined, capped to 1.4, lifted
          // by 192 * 1.4 * 0.5 * 0.1 = 13.44 and sized (100, 50) * 1.4 = (140, 70).
          float sizeMod = Mathf.Max(width, height) / StandardSpriteSize;

          // outline
          if (sizeMod > addOutlineSizeMod)
          {
            float outlineMod = PrideTor.InverseLerpClamped(0, 0.5f, sizeMod - addOutlineSizeMod) * 1f;

            imageOutline.enabled = true;
            imageOutline.effectDistance = new Vector2(outlineMod, outlineMod);

            // loosly cap larg weapons so they don't cover up what they are standing on
            if (sizeMod > maxSizeMod)
              sizeMod = maxSizeMod;

            Vector3 localPosition = imageLocalPosition;
            localPosition.y += StandardSpriteSize * sizeMod * 0.5f * yOffsetMod;
            imageTransform.localPosition = localPosition;
          }
          else
          {
            imageOutline.enabled = false;

            imageTransform.localPosition = imageLocalPosition;
          }

          // The longer side becomes 100 and the other keeps the aspect ratio, so a 96 by 192
          // sprite at sizeMod 1 gets (50, 100). Square sprites take the second branch.
          if (width > height)
            imageTransform.sizeDelta = new Vector2(100, (height * (100.0f / width))) * sizeMod;
          else
            imageTransform.sizeDelta = new Vector2(width * (100.0f / height), 100) * sizeMod;
        }


        image.enabled = true;
      }
      else
        image.enabled = false;
    }

    // showingHelper records the helper's state, so the helper is only switched when a change is
    // needed.
    bool controller = InputSystem.ControllerFocused;
    if (showing && !showingHelper && controller)
    {
      helperImage.enabled = true;
      showingHelper = true;
    }
    else if ((!showing || !controller) && showingHelper)
    {
      helperImage.enabled = false;
      showingHelper = false;
    }
  }

  public void UpdateSprite()
  {
    forceUpdate = true;
  }
}
