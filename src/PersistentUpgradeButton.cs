/*
 * Drives one tile of the persistent upgrade shop, paying energy or shards into an upgrade through
 * Beneath. The tile does not always show its configured upgrade: it walks down the dependency
 * chain to the deepest prerequisite that is still locked and shows that one, with a matching icon.
 * OnEnable caches components, wires the click to SpendEnergy(1) and calls Reset. SpendEnergy pays
 * in, plays a sound and refreshes; SetVisibility moves on to the next locked step or marks the
 * tile owned; SetColours picks one of four palettes from the selection and unlock state.
 * PersistentUpgradeUI sets Selected from the current UI selection.
 */
using UnityEngine;
using UnityEngine.UI;

public class PersistentUpgradeButton : MonoBehaviour
{
    public Beneath.ProgressionUpgrades upgrade;
    public Image icon;
    public Image energyIcon;
    public Image shardIcon;
    public Text cost;
    public Text spent;
    public Text owned;
    public GameObject[] unownedObjects;
    public Text nameText;
    public Text descriptionText;
    public bool isFacilityShop;
    
    public Image iconBG;
    public Image costBG;
    public Image headerBG;
    public Image mainBG;
    
    private const float ColourMod = 0.55f;
    
    public Sprite sprite, spriteDependency1, spriteDependency2;

    public Color unlockedColour;

    private const string UnlockedText = "OWNED";
    
    Color32 iconBGColourSelected = new Color32(195, 23, 12, (int)(0.35f * 255));
    Color32 costBGColourSelected = new Color32(139, 0, 0, 213);
    Color32 headerBGColourSelected = new Color32(183, 11, 0, (int)(1f * 255));
    Color32 mainBGColourSelected = new Color32(188, 65, 58, (int)(0.35f * 255));

    Color32 iconBGColour = new Color32(80, 15, 11, (int)(0.35f * 255));
    Color32 costBGColour = new Color32(104, 29, 25, (int)(1f * 255));
    Color32 headerBGColour = new Color32(80, 15, 11, (int)(1f * 255));
    Color32 mainBGColour = new Color32(80, 15, 11, (int)(0.35f * 255));    
    
    /// <summary>
    /// Dimmed copies of the palettes above, used for unlocked upgrades. Multiplying a Color scales
    /// all four channels by 0.55, so red 80 becomes 44 and alpha 89 becomes 49. OnEnable then
    /// restores each alpha from its undimmed twin.
    /// </summary>
    Color32 unlockediconBGColourSelected = (Color)new Color32(195, 23, 12, (int)(0.35f * 255)) * ColourMod;
    Color32 unlockedcostBGColourSelected = (Color)new Color32(139, 0, 0, 213) * ColourMod;
    Color32 unlockedheaderBGColourSelected = (Color)new Color32(183, 11, 0, (int)(1f * 255)) * ColourMod;
    Color32 unlockedmainBGColourSelected = (Color)new Color32(188, 65, 58, (int)(0.35f * 255)) * ColourMod;

    Color32 unlockediconBGColour = (Color)new Color32(80, 15, 11, (int)(0.35f * 255)) * ColourMod;
    Color32 unlockedcostBGColour = (Color)new Color32(104, 29, 25, (int)(1f * 255)) * ColourMod;
    Color32 unlockedheaderBGColour = (Color)new Color32(80, 15, 11, (int)(1f * 255)) * ColourMod;
    Color32 unlockedmainBGColour = (Color)new Color32(80, 15, 11, (int)(0.35f * 255)) * ColourMod;

    /// <summary>
    /// Not serialized, so every tile starts unselected. It is set through Selected so that the
    /// colours follow.
    /// </summary>
    [System.NonSerialized]
    public bool selected = false;
    
    bool unlocked = false;
    private JALVIRIOButton button;
    private Image bgImage;
    private Beneath.PersistantProgression.UpgradeItem upgradeItem;
    private PersistentUpgradeUI persistentUI;
    private CanvasGroup canvasGroup;

    /// <summary>
    /// Cost text colours for the energy shop and the facility shop.
    /// </summary>
    static Color EnergyShopColour = new Color(0.7752614f, 0, 1f, 1f);
    static Color FacilityShopColour = new Color(0f, 0.7059708f, 1f, 1f);
    
    private const string SoundShopBuy = "ShopBuy";
    private const string SoundShopUpgradeComplete = "ShopUpgradeComplete";
    private const string SoundShopUpgradeMaxed = "ShopUpgradeMaxed";
    private const string SoundShopInsufficientFunds = "ShopInsufficientFunds";
    
    
    void OnEnable()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        bgImage = GetComponent<Image>();
        button = GetComponentInChildren<JALVIRIOButton>();
        upgradeItem = Beneath.GetUpgrade(upgrade);
        persistentUI = GetComponentInParent<PersistentUpgradeUI>();
        
        // A new event replaces onClick instead of adding a listener. Listeners from the inspector
        // are dropped, and enabling the tile again does not stack clicks.
        Button.ButtonClickedEvent buttonClickedEvent = new Button.ButtonClickedEvent();
        buttonClickedEvent.AddListener(() => 
        {
            SpendEnergy(1);
        });
        button.onClick = buttonClickedEvent;
        
        //Get bgs
        Image[] children = GetComponentsInChildren<Image>();

        // Background images are found by child object name and override any inspector assignment.
        // The image named "HeaderBG (1)" is used as mainBG, and when names repeat the last match
        // wins.
        for (int i = 0; i < children.Length; i++)
        {
            if (children[i].name == "HeaderBG")
            {
                headerBG = children[i];
            }
            else if (children[i].name == "IconBG")
            {
                iconBG = children[i];
            }
            else if (children[i].name == "HeaderBG (1)")
            {
                mainBG = children[i];
            }
            else if (children[i].name == "CostBG")
            {
                costBG = children[i];
            }
        }

        unlockediconBGColourSelected.a = iconBGColourSelected.a;
        unlockedcostBGColourSelected.a = costBGColourSelected.a;
        unlockedheaderBGColourSelected.a = headerBGColourSelected.a;
        unlockedmainBGColourSelected.a = mainBGColourSelected.a;

        unlockediconBGColour.a = iconBGColour.a;
        unlockedcostBGColour.a = costBGColour.a;
        unlockedheaderBGColour.a = headerBGColour.a;
        unlockedmainBGColour.a = mainBGColour.a;
        
        Reset();
    }

    public void Reset()
    {
        int xLeg = 0;
        // Walk toward the root of the chain while the next prerequisite is locked, counting the
        // steps. With C needing B needing A, and both A and B locked, this stops on A with xLeg 2;
        // with only B locked it stops on B with xLeg 1. The walk starts from the current
        // upgradeItem, not from the configured upgrade.
        while (upgradeItem.dependency != null && !upgradeItem.dependency.IsUnlocked())
        {
            upgradeItem = upgradeItem.dependency;
            xLeg++;
        }
        
        cost.text = upgradeItem.cost.GetValue() + "";
        cost.color = isFacilityShop ? FacilityShopColour : EnergyShopColour;
        spent.text = string.Format("<color=#{0}>{1}</color>/<color=#{0}>{2}</color>", isFacilityShop ? Beneath.ShardColourHex : Beneath.EnergyColourHex, upgradeItem.progress.GetValue(), upgradeItem.cost.GetValue());

        // The base sprite goes on first, then a prerequisite sprite for one or two steps down.
        // Deeper steps, or a missing sprite, keep whatever is already set.
        if (sprite != null)
            icon.sprite = sprite;
        
        if (xLeg == 0)
        {
            if (sprite != null)                
                icon.sprite = sprite;
        }
        else if (xLeg == 1)
        {
            if (spriteDependency1 != null)                
                icon.sprite = spriteDependency1;
        }
        else if (xLeg == 2)
        {
            if (spriteDependency2 != null)                
                icon.sprite = spriteDependency2;
        }
        
        SetVisibility();
        
        nameText.text = LocalisationManager.Translate(upgradeItem.Name);
        descriptionText.text = LocalisationManager.Translate(upgradeItem.Description);
        
        energyIcon.enabled = !isFacilityShop;
        shardIcon.enabled = isFacilityShop;
        
        // This re-shows the unowned objects and hides the owned label, undoing what the
        // SetVisibility call above did for an owned upgrade. That is why SetVisibility runs again
        // at the end.
        ObjectUtils.ActivateGameobjects(unownedObjects);
        owned.gameObject.SetActive(false);

        Selected = false;
        
        SetVisibility();
    }

    public bool Selected
    {
        get { return selected;  }
        set
        {
            // The rollover sound plays only on the change from unselected to selected, so
            // PersistentUpgradeUI setting Selected true every frame stays silent.
            if (!selected && value)
            {
                FinalMenu.RolloverSound(false);
            }

            selected = value;
            SetColours();
        }
    }
    
    [Beebyte.Obfuscator.SkipRename]
    public void SpendEnergy(int spendAmount = 1)
    {
        // An owned item takes no more currency.
        if (!upgradeItem.IsUnlocked())
        {
            bool successForAnyShard = false;

            for (int i = 0; i < spendAmount; i++)
            {
                // The spend call sits before || so it runs on every pass; the other way round,
                // short-circuiting would stop spending after the first success. The flag ends true
                // if any unit was accepted.
                if (!isFacilityShop)
                    successForAnyShard = Beneath.SpendEnergyOnUpgrade(upgradeItem) || successForAnyShard;
                else
                    successForAnyShard = Beneath.SpendShardOnUpgrade(upgradeItem) || successForAnyShard;
            }
            
            if (upgradeItem.IsUnlocked())
            {
                // When the configured upgrade itself is finished the chain is complete. Finishing
                // a prerequisite plays the completion sound instead.
                if (upgradeItem == Beneath.GetUpgrade(upgrade))
                    JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundShopUpgradeMaxed), CameraManager.GetCameraPosition());
                else
                    JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundShopUpgradeComplete), CameraManager.GetCameraPosition());

                StatsManager.UnlockAchievement("Upgrades");

                if (upgradeItem.type == Beneath.ProgressionUpgrades.ClassGuardian
                    || upgradeItem.type == Beneath.ProgressionUpgrades.ClassMauler
                    || upgradeItem.type == Beneath.ProgressionUpgrades.ClassNecromancer
                    || upgradeItem.type == Beneath.ProgressionUpgrades.ClassSorceror
                    || upgradeItem.type == Beneath.ProgressionUpgrades.ClassWraith)
                {
                    StatsManager.UnlockAchievement("Powered Up");
                }
                
                // Reset, through SetVisibility, moves the tile on to the next locked step or marks
                // it owned.
                Reset();
            }
            else
            {
                // Still locked: a partial payment plays the buy sound, and no accepted unit plays
                // the insufficient-funds sound. The progress text is rewritten either way.
                if (successForAnyShard)
                    JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundShopBuy), CameraManager.GetCameraPosition());
                else
                    JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundShopInsufficientFunds), CameraManager.GetCameraPosition());

                spent.text = string.Format("<color=#{0}>{1}</color>/<color=#{0}>{2}</color>", isFacilityShop ? Beneath.ShardColourHex : Beneath.EnergyColourHex, upgradeItem.progress.GetValue(), upgradeItem.cost.GetValue());
                SetVisibility();
            }
        }
    }

    void SetVisibility()
    {
        // Only an unlocked item changes the tile; a locked one leaves it as it is.
        if (upgradeItem.IsUnlocked())
        {
            // The shown item was a prerequisite, so restart from the configured upgrade and find
            // the next locked step. Cost, progress and icon are updated here, while name and
            // description are set only by Reset.
            if (upgradeItem != Beneath.GetUpgrade(upgrade))
            {
                upgradeItem = Beneath.GetUpgrade(upgrade);
                
                int xLeg = 0;
                while (upgradeItem.dependency != null && !upgradeItem.dependency.IsUnlocked())
                {
                    upgradeItem = upgradeItem.dependency;
                    xLeg++;
                }
                
                cost.text = upgradeItem.cost.GetValue() + "";
                spent.text = string.Format("<color=#{0}>{1}</color>/<color=#{0}>{2}</color>", isFacilityShop ? Beneath.ShardColourHex : Beneath.EnergyColourHex, upgradeItem.progress.GetValue(), upgradeItem.cost.GetValue());

                if (xLeg == 0)
                {
                    if (sprite != null)                
                        icon.sprite = sprite;
                }
                else if (xLeg == 1)
                {
                    if (spriteDependency1 != null)                
                        icon.sprite = spriteDependency1;
                }
                else if (xLeg == 2)
                {
                    if (spriteDependency2 != null)                
                        icon.sprite = spriteDependency2;
                }
                
                unlocked = false;
                SetColours();
                return;
            }

            // Reached only when the configured upgrade itself is unlocked: hide the purchase
            // elements and show the owned label.
            ObjectUtils.DeactivateGameobjects(unownedObjects);
            owned.gameObject.SetActive(true);
            unlocked = true;

            SetColours();
        }
    }

    void SetColours()
    {
        // There are four palettes: selected or not, each in a normal and a dimmed unlocked form.
        // The choice is made on each call from the live unlock state.
        if (!selected)
        {
            //Select colours
            iconBG.color = upgradeItem.IsUnlocked() ? unlockediconBGColour : iconBGColour;
            headerBG.color = upgradeItem.IsUnlocked() ? unlockedheaderBGColour : headerBGColour;
            mainBG.color = upgradeItem.IsUnlocked() ? unlockedmainBGColour : mainBGColour;
            costBG.color = upgradeItem.IsUnlocked() ? unlockedcostBGColour : costBGColour;
        }
        else
        {
            iconBG.color = upgradeItem.IsUnlocked() ? unlockediconBGColourSelected : iconBGColourSelected;
            headerBG.color = upgradeItem.IsUnlocked() ? unlockedheaderBGColourSelected : headerBGColourSelected;
            mainBG.color = upgradeItem.IsUnlocked() ? unlockedmainBGColourSelected : mainBGColourSelected;
            costBG.color = upgradeItem.IsUnlocked() ? unlockedcostBGColourSelected : costBGColourSelected;
        }
    }
}
