/*
 * Runs a display case that sells or gives either a power-up or an item. Start, or an outside call
 * to SetType, decides which one. SetType sets the cost, keeps the matching visual or creates the
 * item pickup, and writes the world-button prompt. It records the prompt kind in textType so that
 * SetText and CheckText can redraw the price when the player's coupon status changes.
 * DoPressAction tries the purchase through Beneath and, on success, breaks the glass, plays sounds
 * and grants the item or power-up.
 */
using System;
using UnityEngine;
using TNet;

public class BeneathDisplayCase : WorldButtonAction
{
    /// <summary>
    /// Indexed by the PowerUpType cast to int, in parallel with Costs and pickupVisuals, so types
    /// 0–4 each have a name, a price and a visual.
    /// </summary>
    private string[] Names = { "Health", "Power", "Health Boost", "Stamina Boost", "Speed Boost" };

    public GameObject[] pickupVisuals;
    public bool isFreebie;
    public bool randomSetup;
    public bool autoSetup;
    public Beneath.PowerUpType type;

    public bool isItem;

    public GameObject brokenElements;
    public GameObject unbrokenTop;
    public GameObject unbrokenGlass;
    public Transform itemParent;
    [NonSerialized]
    public BeneathItemPickup itemObject;
    public Beneath.Item item = Beneath.Item.AmmoPackI;

    private const string SoundDisplayCaseGlassBreak = "DisplayCaseGlassBreak";

    private bool pressed;
    [NonSerialized]
    public bool hasBeenUsed;

    private int cost;
    /// <summary>
    /// Base prices for the five power-up types, in the same order as Names. For example, type 2
    /// ("Health Boost") costs 1000 before the mode adjustments in SetType.
    /// </summary>
    private int[] Costs = { 300, 300, 1000, 1000, 1000 };

    private TNObject tnObject;

    bool playerHasCoupon;
    /// <summary>
    /// -1 means not set up yet. 0 means an item is for sale, 1 means an item to collect, 2 means a
    /// power-up for sale and 3 means a power-up to take. SetText only redraws for 0 and 2.
    /// </summary>
    private int textType = -1;

    /// <summary>
    /// regularGoldAmount holds the price shown without a coupon. textGoldReplace holds the
    /// translated prompt with a {0} slot that SetText fills with the price.
    /// </summary>
    int regularGoldAmount;
    string textGoldReplace;

    void OnEnable()
    {
        tnObject = GetComponent<TNObject>();
    }

    /// <summary>
    /// This polls the coupon state and rebuilds the prompt only when that state flips, so the text
    /// isn't reformatted on every call.
    /// </summary>
    public override void CheckText()
    {
        var hasCoupon = CharacterManager.player.HasItem(Beneath.Item.Coupon);
        if (playerHasCoupon != hasCoupon)
        {
            playerHasCoupon = hasCoupon;
            SetText();
        }
    }

    /// <summary>
    /// Returns true only when Beneath accepts the purchase at the cost SetType chose. A refused
    /// purchase changes nothing and returns false.
    /// </summary>
    public override bool DoPressAction()
    {
        bool pressed = false;
        if (!this.pressed)
        {
            if (isItem)
            {
                if (Beneath.BuyItem(item, cost))
                {
                    // A free item only plays the pickup sound and leaves the glass intact. A paid
                    // item shows the broken glass and plays both the buy and break sounds.
                    if (!isFreebie)
                    {
                        unbrokenGlass.SetActive(false);
                        unbrokenTop.SetActive(false);
                        brokenElements.SetActive(true);

                        JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("ItemBuy"), EntityManager.MainPlayerTransformPosition, EntityManager.MainPlayerTransform, false, null, null, false, false, null);
                        JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundDisplayCaseGlassBreak), itemParent.position, null, false, null, null, false, false, null);
                    }
                    else
                    {
                        JALVIRIOSoundManager.PlayOneShot("ItemPickup", EntityManager.MainPlayerTransformPosition, EntityManager.MainPlayerTransform, 1f, 1f, 200f, 1f, true, JALVIRIOSoundManager.SoundType.Effect, false);
                    }

                    CharacterManager.player.AddItem(item);
                    // Removes the pickup instance that SetType created under itemParent, now that
                    // the item is in the player's inventory.
                    itemObject.DestroyItem();
                    pressed = true;
                    hasBeenUsed = true;
                }
            }
            else
            {
                if (Beneath.BuyPowerUp(cost, type))
                {
                    if (!isFreebie)
                    {
                        if (GameManager.IsUGC)
                        {
                            // In UGC games the broken pieces are detached and keep their world
                            // pose, so they no longer follow the case's transform once they are
                            // shown.
                            brokenElements.transform.SetParent(null, true);
                        }
                        brokenElements.SetActive(true);

                        JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundDisplayCaseGlassBreak), itemParent.position, null, false, null, null, false, false, null);
                    }

                    // The glass and top are hidden on this path even for freebies. SetType already
                    // turned off their renderers in that case.
                    unbrokenGlass.SetActive(false);
                    unbrokenTop.SetActive(false);
                    // SetType destroyed every other power-up visual, so only the chosen type's
                    // visual is removed here.
                    Destroy(pickupVisuals[((int)type)]);

                    pressed = true;
                    hasBeenUsed = true;
                }
            }
        }
        return pressed;
    }

    public override void DoUnpressAction()
    {

    }

    [RFC(114)]
    public void ButtonPressOnOther(byte nothing)
    {
    }

    private void Start()
    {
        if (randomSetup)
        {
            // The int Range gives 0–4, which covers the five entries of Names, Costs and
            // pickupVisuals.
            SetType((Beneath.PowerUpType)UnityEngine.Random.Range(0, 5));
        }
        else if (autoSetup)
        {
            // For item cases the item enum value doubles as the index that selects the item path.
            // Otherwise -1 selects the power-up path.
            SetType(type, isItem ? (int)item : -1);
        }
    }

    /// <summary>
    /// A randomItemIndex of 0 or more sets up an item, and a negative one sets up the power-up
    /// given by type. The coupon state is captured here so that CheckText only reacts to later
    /// changes.
    /// </summary>
    public void SetType(Beneath.PowerUpType type, int randomItemIndex = -1)
    {
        randomSetup = false;

        playerHasCoupon = CharacterManager.player.HasItem(Beneath.Item.Coupon);

        if (randomItemIndex >= 0)
        {
            // Items are free during a Beneath transition and cost 500 otherwise.
            cost = (GameManager.IsBeneath && Beneath.InTransition) ? 0 : 500;

            Beneath.Item newType = (Beneath.Item)randomItemIndex;
            var itemPrefab = Beneath.GetItemInfo(newType).itemPrefab;
            var itemInstance = Instantiate(itemPrefab, itemParent.position, itemParent.rotation, itemParent);
            itemObject = itemInstance.GetComponent<BeneathItemPickup>();
            if (!isFreebie)
            {
                itemObject.isStaticNonWeapon = true;
                itemObject.gameObject.layer = LayerManager.DefaultLayer;
            }

            isItem = true;
            // An item case shows the item itself, so all five power-up visuals are removed.
            for (int i = 0; i < 5; i++)
            {
                Destroy(pickupVisuals[i]);
            }

            // Free items leave the prompt and textType untouched.
            if (!isFreebie)
            {
                BeneathItemInfo itemInfo = Beneath.GetItemInfo(newType);
                item = itemInfo.itemType;

                // cost is only above zero outside a transition. In that case the case shows a buy
                // prompt. During a transition the cost is 0 and it shows a collect prompt instead.
                if (GameManager.IsBeneath && cost > 0)
                {
                    regularGoldAmount = cost;
                    // The name and a coloured gold label go into the template now. The number
                    // itself is left as {0} for SetText, which shows "0" when the player holds a
                    // coupon.
                    textGoldReplace = LocalisationManager.TranslateAndReplace("buy {REPLITEM} for {REPLCOST}", "{REPLITEM}", itemInfo.name, "{REPLCOST}", "<color=#" + Beneath.GoldColourHex + ">{0} " + LocalisationManager.Translate("Gold") + "</color>");

                    string description = itemInfo.description;
                    GetComponent<WorldButton>().interactUIDescription = description;

                    textType = 0;
                    SetText();
                }
                else
                {
                    string collectText = LocalisationManager.TranslateAndReplace("collect {REPLITEM}", "{REPLITEM}", itemInfo.name);
                    string description = itemInfo.description;
                    GetComponent<WorldButton>().interactUIText = collectText;
                    GetComponent<WorldButton>().interactUIDescription = description;

                    textType = 1;
                }
            }
        }
        else
        {
            this.type = type;
            int _type = (int)type;
            int i;
            // Keeps only the visual at the chosen type's index.
            for (i = 0; i < 5; i++)
            {
                if (i != _type)
                {
                    Destroy(pickupVisuals[i]);
                }
            }

            // In a Beneath transition the power-up is free. Otherwise the base price from Costs
            // applies.
            cost = (GameManager.IsBeneath && Beneath.InTransition) ? 0 : Costs[_type];

            if (GameManager.IsEndlessArena)
            {
                // In Endless Arena, type 0 and power cost 2.5 times as much, so 300 becomes 750.
                if (type == 0 || type == Beneath.PowerUpType.power)
                {
                    cost = Mathf.RoundToInt(cost * 2.5f);
                }
            }

            // A paid power-up in Beneath or Endless Arena gets a price prompt and returns early,
            // so its glass renderers stay on. Freebies, and cases in other modes, fall through to
            // the "take" prompt.
            if (GameManager.IsBeneath || GameManager.IsEndlessArena)
            {
                if (!isFreebie)
                {
                    regularGoldAmount = cost;
                    textGoldReplace = LocalisationManager.TranslateAndReplace("buy {REPLITEM} for {REPLCOST}", "{REPLITEM}", LocalisationManager.UppercaseFirst(LocalisationManager.Translate(Names[_type])), "{REPLCOST}", "<color=#" + Beneath.GoldColourHex + ">{0} " + LocalisationManager.Translate("Gold") + "</color>");
                    GetComponent<WorldButton>().interactUIDescription = string.Empty;

                    textType = 2;
                    SetText();
                    return;
                }
            }

            // Freebies hide the glass and top renderers, while paid cases keep them visible.
            unbrokenGlass.GetComponent<Renderer>().enabled = !isFreebie;
            unbrokenTop.GetComponent<Renderer>().enabled = !isFreebie;

            string takeText = String.Format(LocalisationManager.TranslateAndReplace("take {REPLITEM}", "{REPLITEM}", LocalisationManager.UppercaseFirst(LocalisationManager.Translate(Names[_type]))));
            GetComponent<WorldButton>().interactUIText = takeText;
            GetComponent<WorldButton>().interactUIDescription = string.Empty;

            textType = 3;
        }
    }

    /// <summary>
    /// Types 0 and 2 both insert the price into the stored template. For example, a cost of 1000
    /// shows "1000" without a coupon and "0" with one. Other textType values leave the prompt as
    /// SetType wrote it.
    /// </summary>
    void SetText()
    {
        if (textType == 0)
        {
            string priceText = String.Format(textGoldReplace, playerHasCoupon ? "0" : regularGoldAmount.ToString());
            GetComponent<WorldButton>().interactUIText = priceText;
        }
        else if (textType == 2)
        {
            string priceText = String.Format(textGoldReplace, playerHasCoupon ? "0" : regularGoldAmount.ToString());
            GetComponent<WorldButton>().interactUIText = priceText;
        }
    }
}
