/*
 * Shows and runs the upgrade shop panel. Other code opens it by setting the static Show flag,
 * which Update polls. While the panel is up, Update refreshes the currency count, marks the tile
 * under the current UI selection as Selected and unmarks the previous one. It also offers a
 * spend-five shortcut on gamepad and closes the panel on UI cancel. Close saves changes, clears
 * Show and hides the canvas.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PersistentUpgradeUI : MonoBehaviour
{
    public Canvas canvas;
    public Text energyText;
    public bool isFacilityShop;
    public RectTransform scrollViewTransform;
    public GameObject closeButton;
    public RectTransform currencyGroupTransform;
    public GameObject spend5Hint;
    
    private const string SoundShopOpen = "ShopOpen";
    private const string SoundShopClose = "ShopClose";

    bool showing = false;
    public static bool Show = false;
    
    PersistentUpgradeButton lastSelectedButton;

	// Use this for initialization
	void Start () {
        Show = false;
        
	    // Outside a transition, a shop level and the hub, the whole object is destroyed, not only
	    // this component.
	    if (!Beneath.InTransition && !Beneath.IsLevelWithUpgradeShop() && !GameManager.IsBeneathHub)
	    {
	        Destroy(gameObject);
	    }
	    else
	    {
	        canvas.enabled = false;
	        canvas.gameObject.SetActive(false);
	    }
	}
	
	// Update is called once per frame
	void Update () {
	    if (!showing)
	    {
	        if (Show)
	        {
                JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundShopOpen), CameraManager.GetCameraPosition());
                showing = true;
	            canvas.gameObject.SetActive(true);
	            canvas.enabled = true;
                GameManager.InMenu = true;
            }
        }
	    else
	    {
	        int cashTotal = !isFacilityShop ? Beneath.Energy : Beneath.Shards;
	        energyText.text = cashTotal.ToString();
	        PersistentUpgradeButton selected = null;
	        
            GameObject selectedUIObject = InputSystem.SelectedUIObject();
            if (selectedUIObject != null && selectedUIObject.transform.parent != null)
            {
                // The selectable is a child of the tile, so the tile component is looked up on its
                // parent.
                selected = selectedUIObject.transform.parent.GetComponent<PersistentUpgradeButton>();

                if (selected)
                {
                    selected.Selected = true;
                }
            }

            if (lastSelectedButton != null && lastSelectedButton != selected)
            {
                lastSelectedButton.Selected = false;
            }

            lastSelectedButton = selected;

            if (spend5Hint)
            {
                if (selected)
                {
                    // The hint needs a selected tile, controller focus and at least 5 currency.
                    // With 4 it hides, so a five-unit spend is offered only when it can be paid in
                    // full.
                    if (InputSystem.ControllerFocused && cashTotal >= 5)
                    {
                        if (!spend5Hint.activeSelf)
                            spend5Hint.SetActive(true);

                        if (InputSystem.GamepadButtonPressedTopRow2())
                        {
                            selected.SpendEnergy(5);
                        }
                    }
                    else if (spend5Hint.activeSelf)
                    {
                        spend5Hint.SetActive(false);
                    }
                }
                else if (spend5Hint.activeSelf)
                {
                    spend5Hint.SetActive(false);
                }
            }
                        
            // Cancel is ignored while the ConsoleNoUser popup is up.
            if (!ConsoleNoUser.IsShowing && InputSystem.GetButtonDown(InputSystem.ActionUICancel))
                Close();
        }
    }

    [Beebyte.Obfuscator.SkipRename]
    public void Close()
    {
        Beneath.SaveIfChanged(false);
        // Clearing Show stops Update from opening the panel again on the next frame. The close
        // sound plays only if the panel was actually open.
        Show = false;
        
        if(showing)
            JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundShopClose), CameraManager.GetCameraPosition());
        showing = false;
        
        canvas.enabled = false;
        canvas.gameObject.SetActive(false);                    
        GameManager.InMenu = false;
    }
}
