/*
 * Spawns a hit effect, an optional area explosion and an optional enemy impact animation at a hit
 * point, throttled to one every minFrequency seconds. In multiplayer, each local hit is packed
 * into eight bytes and sent to the other peers. Their SyncSpawnImpact replays it through the same
 * method, flagged as synced so it is not sent again.
 */
using UnityEngine;
using TNet;

public class WeaponHitImpact : MonoBehaviour
{
    public GameObject[] impactEffect;
    public float hitDamageModifier = 1f;
    public float minFrequency = 0.4f;

    public Enemy enemy;

    public float generalExplositionRadius = 5;
    public bool affectWeapons = true;

    public bool bulletsOnly;
    private float lastEffectSpawnTime;
    public bool doGeneralExplosion;
    public float koForce;
    public float knockbackForce;
    public float generalPhysicsForce;
    public bool setRotation = true;
    public bool createEffectAtZero;
    public bool doImpactAnimation;

    //	Network variables
    private TNObject tnObject;

    private void Awake() {
        tnObject = GetComponent<TNObject>();
    }

    public virtual void SpawnImpact(Vector3 position, Vector3 hitFromDirection, bool fromSync=false) {
        float currentTime = Time.time;
        // Since lastEffectSpawnTime starts at 0, nothing spawns until Time.time exceeds
        // minFrequency. With 0.4, hits at 1.0 s and 1.3 s give one effect, and the next can come
        // only after 1.4 s.
        if(lastEffectSpawnTime < currentTime - minFrequency) {
            lastEffectSpawnTime = currentTime;

            // impactEffect must hold at least one prefab.
            GameObject effectToSpawn = impactEffect[Random.Range(0, impactEffect.Length)];
            // createEffectAtZero places the effect at this object instead of at the hit point;
            // setRotation faces it along the hit direction, otherwise the prefab's own rotation is
            // kept.
            Instantiate(effectToSpawn, ((createEffectAtZero)?transform.position:position), setRotation?Quaternion.LookRotation(hitFromDirection):effectToSpawn.transform.rotation);
		
            // Only the host or a single-player game applies the explosion forces.
            if(doGeneralExplosion && NetworkManager.IsSinglePlayerOrHost) {
                EntityManager.GeneralExplosion(transform.position, generalExplositionRadius, koForce > 0, knockbackForce > 0, generalPhysicsForce > 0, affectWeapons, koForce, knockbackForce, generalPhysicsForce, enemy);
            }
            if(doImpactAnimation && enemy && !enemy.isDead) {
                enemy.AnimateImpact(false, true, 1, position + hitFromDirection);
            }
        }
        // The message is sent even when the effect above was throttled.
        if(!fromSync && NetworkManager.IsMultiplayer && tnObject) {
            // Layout: bytes 0-5 hold the compressed position and bytes 6-7 hold the direction
            // packed into a UInt16; SyncSpawnImpact reads the same offsets.
            byte[] compressedData = new byte[8];
            JALVIRIOCompression.CompressVector3To6Bytes(position, ref compressedData);
            System.Array.Copy(System.BitConverter.GetBytes(JALVIRIOCompression.CompressDirectionVectorToUInt16(hitFromDirection)), 0, compressedData, 6, 2);
            NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject,
                PTTRNet.RFC_SyncWeaponHitImpact, new object[] {
                    compressedData
                });
        }
    }

    [RFC(PTTRNet.RFC_SyncWeaponHitImpact)]
    public void SyncSpawnImpact(byte[] data) {
        Vector3 pos = JALVIRIOCompression.DecompressVector3From6Bytes(data, 0);
        Vector3 direction = JALVIRIOCompression.DecompressDirectionVectorFromUInt16(System.BitConverter.ToUInt16(data, 6));
        // fromSync true stops the receiver from sending the hit back.
        SpawnImpact(pos, direction, true);
    }
}
