/*
 * Implements a collectible item built on Weapon. Start records its first renderer object and
 * spawns a coloured pickup effect as a child. It also adds a looping attract sound and a slow
 * spin, then registers with Beneath.ItemAdded. DestroyItem removes the item once and lets the
 * effect fade out on its own. ReplaceItem swaps in another item's prefab at the same spot and
 * passes on the shop and display-case links.
 */
using System;
using UnityEngine;
using FMOD.Studio.Unity;

public class BeneathItemPickup : Weapon
{
    protected override void Start()
    {
        // GetComponentInChildren also searches this object, so the first renderer found here or
        // below it is used.
        this.rendererObjects = new GameObject[]
        {
            base.GetComponentInChildren<Renderer>().gameObject
        };
        this.effectGO = UnityEngine.Object.Instantiate<GameObject>(EntityManager.Instance.itemPickupEffect, base.transform.position, base.transform.rotation, base.transform);
        this.effect = this.effectGO.GetComponent<BeneathItemPickupEffect>();
        this.effect.SetColour(this.effectColour);
        JALVIRIOConstantLoopingSound loopSound = base.gameObject.AddComponent<JALVIRIOConstantLoopingSound>();
        loopSound.soundName = "ItemAttractLoop";
        loopSound.distance = 25f;
        this.hasLoopSound = true;
        // The spin is 20 degrees per second around Y, which is a full turn every 18 seconds.
        base.gameObject.AddComponent<JALVIRIOSimpleRotate>().eulerAnglePerSecond = new Vector3(0f, 20f, 0f);
        Beneath.ItemAdded(this);
    }

    private void OnDestroy()
    {
        if (this.hasLoopSound)
        {
            this.hasLoopSound = false;
        }
    }

    public void DestroyItem()
    {
        // The destroyed flag turns repeat calls into no-ops. Shop items also send a bought message
        // to the other players.
        if (!this.destroyed)
        {
            if (this.isInShop)
            {
                NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.ZeroByteArray(PTTRNet.MessageTypeBeneathShopItemBought), PTTRNet.MessageTypeBeneathShopItemBought);
            }
            this.destroyed = true;
            this.effect.DestroySelf();
            // The effect is detached with its world position kept, so it outlives this object.
            // DestroySelf then removes it after five seconds.
            this.effectGO.transform.SetParent(null, true);
            UnityEngine.Object.Destroy(base.gameObject);
        }
    }

    public BeneathItemPickup ReplaceItem(Beneath.Item newItemType)
    {
        if (this.destroyed)
        {
            return null;
        }
        // The replacement gets the same parent, position and rotation, so its place in the
        // hierarchy is kept.
        GameObject replacementObject = UnityEngine.Object.Instantiate<GameObject>(Beneath.GetItemInfo(newItemType).itemPrefab, base.transform.position, base.transform.rotation, base.transform.parent);
        BeneathItemPickup replacement = replacementObject.GetComponent<BeneathItemPickup>();
        replacement.isInShop = this.isInShop;
        // When the item sits in a display case, the replacement is marked as static, moved to the
        // default layer, and linked both ways with the case.
        if (this.displayCase)
        {
            replacement.isStaticNonWeapon = true;
            replacementObject.layer = LayerManager.DefaultLayer;
            replacement.displayCase = this.displayCase;
            this.displayCase.itemObject = replacement;
        }
        // The effect is a child here, so it is destroyed together with this object.
        UnityEngine.Object.Destroy(base.gameObject);
        return replacement;
    }

    public Beneath.Item item;

    public Color effectColour = new Color(0.6262445f, 0f, 1f, 0.35f);

    public BeneathDisplayCase displayCase;

    private bool destroyed;

    private GameObject effectGO;

    private BeneathItemPickupEffect effect;

    private bool hasLoopSound;
}
