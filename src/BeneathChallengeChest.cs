/*
 * Drives a loot chest's visual and loot life cycle. Update pulses the attract light until the
 * chest opens, and ChestReady speeds that pulse up and turns on the ready sound. OpenChest plays
 * the opening animation and sound, and only a single-player game or the host spawns the gold,
 * energy and weapons. DestroyChest swaps the closed and open visuals for the destroyed ones.
 */
using System;
using TNet;
using UnityEngine;

public class BeneathChallengeChest : MonoBehaviour
{
    public GameObject[] closedObjects;
    public GameObject[] openObjects;
    public GameObject[] destroyObjects;

    public Animation chestAnimation;

    public BeneathWeaponInfo[] weaponOptions;

    public GameObject readySound;

    public Transform lootSpawnPoint;

    public Light attractLight;

    [NonSerialized]
    public bool opened;

    [NonSerialized]
    public bool ready;

    private void Update()
    {
        // PingPong(t, 1) runs 0→1→0 every 2 units of t. At speed 0.4 one cycle takes 5 seconds,
        // and once ready it takes 1 second. The result is passed to PrideTor.SmoothStep with 0.2
        // and 1 to give the light intensity.
        if (!opened && attractLight)
        {
            attractLight.intensity = PrideTor.SmoothStep(0.2f, 1f, Mathf.PingPong(Time.time * (ready ? 2f : 0.4f), 1f));
        }
    }

    public void ChestReady()
    {
        ready = true;
        readySound.SetActive(true);
    }

    public void OpenChest()
    {
        // readySound is already a GameObject, so the whole ready-sound object is removed. The
        // light component is destroyed as well, and opened stops Update from touching it.
        Destroy(readySound.gameObject);
        Destroy(attractLight);

        opened = true;

        chestAnimation.enabled = true;
        JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("ChallengeChestOpen"), transform.position + new Vector3(0f, 0.5f, 0f), null, false, null, null, false, false, null);

        // The animation and sound run on every peer that calls this. Loot spawning is limited to
        // single player or the host.
        if (NetworkManager.IsSinglePlayerOrHost)
        {
            Vector3 lootSpawnPos = lootSpawnPoint.position;
            // Random.Range with int bounds excludes the maximum, so the base drop is 300–499 gold
            // and 10–19 energy before the Beneath modifiers.
            EntityManager.SpawnGold(lootSpawnPos, Beneath.GetModifiedGoldDrop(UnityEngine.Random.Range(300, 500)));
            EntityManager.SpawnEnergy(lootSpawnPos, Beneath.GetModifiedEnergyDrop(UnityEngine.Random.Range(10, 20)));
            // With two players this gives 2 + 4 = 6 weapons. Each one is picked independently, so
            // repeats are possible.
            int itemCount = 2 + (Beneath.NumPlayers * 2);
            for (int i = 0; i < itemCount; i++)
            {
                BeneathWeaponInfo weaponInfo = weaponOptions[UnityEngine.Random.Range(0, weaponOptions.Length)];
                // Each weapon is placed 1.3 units in front of the spawn point plus a random XZ
                // offset of up to 1 unit, with a random yaw.
                Vector3 itemSpawnPos = lootSpawnPoint.position;
                itemSpawnPos += lootSpawnPoint.forward * 1.3f;
                Vector2 rand = UnityEngine.Random.insideUnitCircle;
                itemSpawnPos.x += rand.x;
                itemSpawnPos.z += rand.y;
                EntityManager.CreateWeapon(weaponInfo.weaponInfo.assetRef, itemSpawnPos, Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f), PrideTor.Vector3Zero, 0UL, 0U, 0U, 0, false, false, false, true, false, false, false, false, false, 0, 0);
            }
        }
    }

    public void DestroyChest()
    {
        EntityManager.CreateDestroyChestEffect(transform.position, Quaternion.identity, false);
        ObjectUtils.DeactivateGameobjects(closedObjects);
        ObjectUtils.DeactivateGameobjects(openObjects);
        ObjectUtils.ActivateGameobjects(destroyObjects);
        Destroy(chestAnimation.gameObject);
        Destroy(attractLight);
    }
}
