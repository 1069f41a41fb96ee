/*
 * Builds a shop's stock and plays its blackhole effect. On the host, GenerateStock swaps each
 * display-case placeholder for a spawned case, giving the first five fixed power-up types. It then
 * rolls one item for slot itemPos, maybe a pursuer trap slot, and random weapons for the other
 * slots, all from the shared LevelRNG in a fixed order. ClientGenerateStock repeats only the case
 * and item work. TriggerBlackhole fires the blackhole and starts a coroutine that animates the
 * drapes' material.
 */
using Rewired;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BeneathShop : MonoBehaviour
{
    public Transform[] itemPoints;

    public Transform[] displayCases;

    public GameObject displayCasePrefab;

    /// <summary>
    /// Set only by GenerateStock; the pickup made in ClientGenerateStock is not stored, so
    /// DestroyItem cannot reach it.
    /// </summary>
    private BeneathItemPickup item;

    public Renderer drapes;

    public ShopBlackhole blackhole;

    public Transform guidingLightStart;

    public Transform guidingLightNext;

    public void GenerateStock(BeneathWeaponInfo[] availableWeapons, LevelRNG levelRNG, int itemPos, BeneathWeaponInfo pursuerTrap)
    {
        for (int i = 0; i < displayCases.Length; i++)
        {
            BeneathDisplayCase displayCase = Instantiate(displayCasePrefab, displayCases[i].position, displayCases[i].rotation).GetComponent<BeneathDisplayCase>();
            // Cases 0 to 4 get fixed power-up types with random setup turned off; any further case
            // keeps the prefab's own setting.
            if (i >= 0 && i < 5)
            {
                displayCase.randomSetup = false;
                if (i == 0)
                {
                    displayCase.SetType(Beneath.PowerUpType.healthBoost);
                }
                if (i == 1)
                {
                    displayCase.SetType(Beneath.PowerUpType.staminaBoost);
                }
                if (i == 2)
                {
                    displayCase.SetType(Beneath.PowerUpType.speedBoost);
                }
                if (i == 3)
                {
                    displayCase.SetType(Beneath.PowerUpType.health);
                }
                if (i == 4)
                {
                    displayCase.SetType(Beneath.PowerUpType.power);
                }
            }
            // The placeholder is removed once a case stands at its position and rotation.
            Destroy(displayCases[i].gameObject);
        }
        
        int itemAmount = itemPoints.Length;
        // The item is rolled before any other roll, so the client's item roll sees the same RNG state.
        int itemCount = 50;
        int iterations = 0;
        Beneath.Item shopItem = default(Beneath.Item);
        // If itemPos is outside the point range, no item is rolled or placed. Otherwise the roll
        // repeats until Beneath.CanSpawnItem accepts, with the attempt count passed in and the
        // item it hands back through out kept.
        if (itemPos >= 0 && itemPos < itemAmount)
        {
            do
            {
                shopItem = (Beneath.Item)levelRNG.Range(0, itemCount);
                iterations++;
            }
            while (!Beneath.CanSpawnItem(shopItem, iterations, out shopItem));
        }
        int pursuerItem;
        // A trap slot is only rolled in area 2, level 0, while the DeathCaptured progression value
        // is false; -1 means there is none.
        if(Beneath.CurrentArea == 2 && Beneath.CurrentLevel == 0 && !Beneath.progression.GetValue(Beneath.SavedValues.DeathCaptured).GetBool())
        {
            pursuerItem = levelRNG.Range(0, itemAmount);
        }
        else
        {
            pursuerItem = - 1;
        }
        // If the trap lands on the item slot, it moves to the next slot, wrapping round to 0. With
        // four points and both on slot 3, the trap goes to slot 0.
        if(pursuerItem >= 0 && pursuerItem == itemPos)
        {
            pursuerItem += 1;
            if(pursuerItem >= itemAmount)
            {
                pursuerItem = 0;
            }
        }

        for (int i = 0; i < itemAmount; i++)
        {
            if (i == itemPos)
            {
                Beneath.Item itemType = shopItem;
                
                // The item sits 0.8 units below its point.
                GameObject go = Instantiate(Beneath.GetItemInfo(itemType).itemPrefab, itemPoints[i].position - new Vector3(0f, 0.8f, 0f), itemPoints[i].rotation);
                this.item = go.GetComponent<BeneathItemPickup>();
                this.item.isInShop = true;

                continue;
            }

            if (i == pursuerItem)
            {
                BeneathWeaponInfo info = pursuerTrap;
                // The trap is placed with its own shop offset, rotation and gold cost, in the same
                // way as the weapons.
                EntityManager.CreateWeapon(info.weaponInfo.assetRef, itemPoints[i].TransformPoint(info.shopOffsetPosition), itemPoints[i].rotation * info.shopOffsetRotation, PrideTor.Vector3Zero, 0UL, 0U, 0U, (ushort)info.goldCost, false, true, true, false, false, false, true, false, false, 0, 0);
            }
            else
            {
                // Each remaining slot rolls its weapon on its own, so the same weapon can appear
                // more than once. These rolls come after the trap roll in the RNG order.
                BeneathWeaponInfo info = availableWeapons[levelRNG.Range(0, availableWeapons.Length)];
                EntityManager.CreateWeapon(info.weaponInfo.assetRef, itemPoints[i].TransformPoint(info.shopOffsetPosition), itemPoints[i].rotation * info.shopOffsetRotation, PrideTor.Vector3Zero, 0UL, 0U, 0U, (ushort)info.goldCost, false, true, true, false, false, false, true, false, false, 0, 0);
            }
        }
    }

    /// <summary>
    /// Client side: creates only the cases and the item, since weapons come through EntityManager.
    /// The item comes out the same as on the host only while the RNG state at the item roll
    /// matches; the host rolls the item before its pursuer and weapon rolls.
    /// </summary>
    public void ClientGenerateStock(LevelRNG levelRNG, int itemPos)
    {
        for (int i = 0; i < displayCases.Length; i++)
        {
            BeneathDisplayCase displayCase = Instantiate(displayCasePrefab, displayCases[i].position, displayCases[i].rotation).GetComponent<BeneathDisplayCase>();
            if (i >= 0 && i < 5)
            {
                displayCase.randomSetup = false;
                if (i == 0)
                {
                    displayCase.SetType(Beneath.PowerUpType.healthBoost);
                }
                if (i == 1)
                {
                    displayCase.SetType(Beneath.PowerUpType.staminaBoost);
                }
                if (i == 2)
                {
                    displayCase.SetType(Beneath.PowerUpType.speedBoost);
                }
                if (i == 3)
                {
                    displayCase.SetType(Beneath.PowerUpType.health);
                }
                if (i == 4)
                {
                    displayCase.SetType(Beneath.PowerUpType.power);
                }
            }
            Destroy(displayCases[i].gameObject);
        }

        int itemAmount = itemPoints.Length;
        for (int i = 0; i < itemAmount; i++)
        {
            if (i == itemPos)
            {
                // Rolls only when the loop reaches itemPos, with no range check before it, so an
                // itemPos outside the point range rolls and places nothing.
                int itemCount = 50;
                int iterations = 0;
                Beneath.Item itemType;
                do
                {
                    itemType = (Beneath.Item)levelRNG.Range(0, itemCount);
                    iterations++;
                }
                while (!Beneath.CanSpawnItem(itemType, iterations, out itemType));
                GameObject go = Instantiate(Beneath.GetItemInfo(itemType).itemPrefab, itemPoints[i].position - new Vector3(0f, 0.8f, 0f), itemPoints[i].rotation);
                go.GetComponent<BeneathItemPickup>().isInShop = true;
            }
        }
    }

    public void DestroyItem()
    {
        if(item != null)
        {
            item.DestroyItem();
        }
    }

    [ContextMenu("Trigger Blackhole")]
    public void TriggerBlackhole()
    {
        blackhole.Trigger();
        StartCoroutine(DrapesRoutine());
    }

    /// <summary>
    /// Works on a copy of the drapes' material so the shared one is not changed, in three phases.
    /// First comes five seconds of rising suction and wind, then 6.25 seconds of falling suction,
    /// then five seconds of wind settling. Wind amount goes 0.5, 1, 0.75, 0.5 and wind speed goes
    /// 0.05, 5.05, 2.55, 0.05, so each phase starts where the last one ended.
    /// </summary>
    private IEnumerator DrapesRoutine()
    {
        Material origMat = drapes.sharedMaterial;
        Material mat = new Material(origMat);
        drapes.sharedMaterial = mat;
        int suctionDistanceID = Shader.PropertyToID("SuctionDistance");
        float windAmount = 0.5f;
        float windSpeed = 5f;
        float t = 0f;
        while(t < 1f)
        {
            t += Time.deltaTime * 0.2f;
            if(t > 1f)
            {
                t = 1f;
            }
            // Suction climbs to 25, plus a wobble of up to 6; the wobble is also scaled by t, so
            // it grows in gradually.
            mat.SetFloat(suctionDistanceID, t * 25f + DrapesSineShit() * t * 6f);

            mat.SetFloat("_WindAmount", 0.5f + t * windAmount);
            mat.SetFloat("_WindSpeed", 0.05f + t * windSpeed);
            yield return null;
        }
        t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime * 0.16f;
            if (t > 1f)
            {
                t = 1f;
            }
            // Mirrors phase one with 1 - t, bringing suction back to 0, where phase three leaves
            // it.
            mat.SetFloat(suctionDistanceID, (1f-t) * 25f + DrapesSineShit() * (1f-t) * 6f);

            mat.SetFloat("_WindAmount", 0.5f + ((1f - t) * 0.5f + 0.5f) * windAmount);
            mat.SetFloat("_WindSpeed", 0.05f + ((1f - t) * 0.5f + 0.5f) * windSpeed);
            yield return null;
        }
        t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime * 0.2f;
            if (t > 1f)
            {
                t = 1f;
            }
            mat.SetFloat("_WindAmount", 0.5f + (1f - t) * 0.5f * windAmount);
            Debug.Log(t + ": " + ((1f - t) * 0.5f * 3f) + " : " + (0.05f + (1f - t) * 0.5f * 3f) + " : " + (0.05f + (1f - t) * 0.5f * windSpeed));
            mat.SetFloat("_WindSpeed", 0.05f + (1f - t) * 0.5f * windSpeed);
            yield return null;
        }
        // The original material goes back on before the copy is destroyed.
        drapes.sharedMaterial = origMat;
        if(mat)
        {
            DestroyImmediate(mat);
        }
    }

    /// <summary>
    /// Returns a value in 0..1 from a sine wave whose frequency itself drifts between 2 and 4
    /// radians per second.
    /// </summary>
    private float DrapesSineShit()
    {
        float s = Mathf.Sin(Time.time * 2f);
        s = s * 0.5f + 0.5f;
        return Mathf.Sin(Time.time * Mathf.Lerp(2f, 4f, s)) * 0.5f + 0.5f;
    }
}
