/*
 * Asset describing one item type, its upgrade links, prefab and sprite, with localised name and
 * description text.
 */
using System;
using UnityEngine;

public class BeneathItemInfo : ScriptableObject
{
    public Beneath.Item itemType;

    public bool hasUpgradeType;
    public bool isUpgradeType;
    public Beneath.Item upgradeType;
    public GameObject itemPrefab;
    public Sprite itemSprite;
    
    
    
    public string name
    {
        get
        {
            // Looks up ITEM_ plus the upper-cased enum name, indexed by the enum's integer value.
            return LocalisationManager.Translate("ITEM_" + Beneath.ItemEnumNames[(int)itemType].ToUpper());
        }
    }
    
    public string description
    {
        get
        {
            return LocalisationManager.Translate("ITEM_DESCRIPTION_" + Beneath.ItemEnumNames[(int)itemType].ToUpper());
        }
    }
}
