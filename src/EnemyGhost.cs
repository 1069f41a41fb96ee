/*
 * Runs a pursuing enemy that each frame turns toward a target player and flies at it. It also
 * feeds its distance to the music manager and can be pulled into a capture device or killed. In
 * single player or on the host, LateUpdate chooses the target, steers, moves and decides on
 * capture. In multiplayer, the host sends messages through the PursuerSync remote call, each
 * tagged by its first byte, and Sync on the other peers applies them. The static
 * SecondRatePursuerDistance keeps the smallest distance reported by idled ghosts during
 * LateUpdate, and the next frame's Update passes it to the music manager and resets it to -1.
 */
using System;
using System.Collections;
using Beebyte.Obfuscator;
using TNet;
using UnityEngine;

public class EnemyGhost : MonoBehaviour
{
    /// <summary>
    /// Speed used when Beneath.PursuerSpeedProgress() returns 0; speedMax is reached at 1, and
    /// values outside 0..1 go past either end because the blend is unclamped.
    /// </summary>
    public float speed = 50.0f;
    public float speedMax = 80.0f;
    /// <summary>
    /// Turn rate in degrees per second, since it feeds Quaternion.RotateTowards; it blends toward
    /// seekerRotationSpeedMax the same way as speed.
    /// </summary>
    public float seekerRotationSpeed = 90.0f;
    public float seekerRotationSpeedMax = 130.0f;
    /// <summary>
    /// Scales forward velocity and vertical tracking; 0 freezes movement (SpawnEffect, SetToIdle)
    /// and 1 is full speed.
    /// </summary>
    private float speedMod = 1;
    private float rotationSpeedMod = 1f;

    public enum State
    {
        Chasing,
        Capturing,
        Captured,
        Teleported
    }

    private State captureState;

    public Transform seekerTarget;

    public GameObject heartSound;

    private PursuerCaptureDevice captureDevice;
    private Vector3 captureDevicePosition;
    private bool captureDeviceExists = false;
    /// <summary>
    /// Kept squared so it can be compared with SqrMagnitude without a square root; capture starts
    /// within 5 units of the device.
    /// </summary>
    private const float CaptureDistanceSqr = 5 * 5;

    private bool capturing = false;
    private bool captured = false;

    private float captureTime = 0;

    /// <summary>
    /// Set by SetToIdle; such a ghost reports distance only through the static below and never
    /// starts a capture or turns on the guiding light.
    /// </summary>
    private bool secondRate = false;

    [NonSerialized]
    public Vector3 velocity;

    private bool isDead = false;

    public static float SecondRatePursuerDistance = -1;

    private IEnemyTarget pursuerTarget;

    //Network Info
    Vector3 lastKnownPosition;
    /// <summary>
    /// A velocity per second covering the whole gap to the last received position, so applying it
    /// for one second closes that gap.
    /// </summary>
    Vector3 netPositionDelta;
    /// <summary>
    /// Last player ID announced; the host sends a target message only when the closest player
    /// changes.
    /// </summary>
    UInt64 lastTargetPlayer;
    float deltaCorrectionRemaining;

    private void Awake()
    {
        tnObject = GetComponent<TNObject>();

        pursuerTarget = EntityManager.MainPlayer;
        rotation = transform.rotation;
    }


    private void OnEnable()
    {
        tnObject = GetComponent<TNObject>();
    }

    /// <summary>
    /// Pushes the music distance out to 1000 and drops any pending idle distance, so a disabled
    /// ghost leaves no value behind.
    /// </summary>
    private void OnDisable()
    {
        PTTRMusicManager.SetPursuerDistance(1000);
        SecondRatePursuerDistance = -1;
    }

    private void Update()
    {
        // set 2nd distance once per frame independent of calls per frame
        if (SecondRatePursuerDistance >= 0)
        {
            PTTRMusicManager.SetPursuerDistance(SecondRatePursuerDistance);
            SecondRatePursuerDistance = -1;
        }
    }

    public Material regularMaterialBones;

    public Material regularMaterialCape;

    public Material regularMaterialHeart;
    public Material switchMaterialBones;

    public Material switchMaterialCape;

    public Material switchMaterialHeart;

    const string StringSpawnIntensity = "_SpawnIntensity";

    /// <summary>
    /// Runs after Update, so a distance gathered here reaches the music manager in the next frame's
    /// Update.
    /// </summary>
    private void LateUpdate()
    {
        if (!captured)
        {
            Vector3 position = transform.position;

            //Check pursuerTarget if in Multiplayer (checking for host)
            if (NetworkManager.IsSinglePlayerOrHost)
            {
                if (NetworkManager.IsMultiplayer)
                {
                    pursuerTarget = CharacterManager.GetClosestPlayerNotInShop(position);
                    // Equals(null) also catches a destroyed Unity object behind the interface,
                    // where the plain null check still passes.
                    if (pursuerTarget != null && !pursuerTarget.Equals(null) && pursuerTarget.GetPlayerID() != lastTargetPlayer)
                    {
                        lastTargetPlayer = pursuerTarget.GetPlayerID();

                        // Layout: byte 0 is tag 3, bytes 1-8 the 64-bit player ID in
                        // BitConverter's machine byte order, which Sync reads back with ToUInt64.
                        byte[] data = new byte[9];
                        data[0] = 3;
                        BitConverter.GetBytes(lastTargetPlayer).CopyTo(data, 1);

                        if (tnObject != null)
                            NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_PursuerSync, new object[] { data });
                    }
                }
                else
                {
                    pursuerTarget = EntityManager.MainPlayer;
                }
            }

            if (pursuerTarget != null) {
                seekerTarget = pursuerTarget.GetTransform();
            }

            float speedProgress = Beneath.PursuerSpeedProgress();
            // With speed 50, speedMax 80 and progress 0.5 this gives 65; progress 1.2 gives 86.
            float currentSpeed = Mathf.LerpUnclamped(speed, speedMax, speedProgress);
            float currentRotationSpeed = Mathf.LerpUnclamped(seekerRotationSpeed, seekerRotationSpeedMax, speedProgress);
            Vector3 pursuerPosition = seekerTarget != null ? seekerTarget.position : transform.position;

            bool timeToDespawn = false;

            if (!secondRate)
            { 
                float pursuerDistance = Vector3.Distance(position, pursuerPosition);
                PTTRMusicManager.SetPursuerDistance(pursuerDistance);
                Beneath.ForceGuidingLight = !isDead && !capturing && pursuerDistance < 10;
            }
            else
            {
                // An idled ghost reports only once GoAndKill has restored speedMod; the smallest
                // distance among such ghosts wins for the frame.
                if (speedMod > 0)
                {
                    float pursuerDistance = Vector3.Distance(position, pursuerPosition);
                    if (SecondRatePursuerDistance < 0 || pursuerDistance < SecondRatePursuerDistance)
                        SecondRatePursuerDistance = pursuerDistance;
                }
            }

            if (pursuerTarget == null) {
                timeToDespawn = true;
            }
            else if (pursuerTarget.IsInShop()) {
                bool intersect;
                var intersectionPoint = PrideTor.ClosestPointOnCircle(new Vector2(Beneath.ShopPosition.x, Beneath.ShopPosition.z), 40, new Vector2(position.x, position.z), out intersect);
                if (intersect) {
                    pursuerPosition.x = intersectionPoint.x;
                    pursuerPosition.z = intersectionPoint.y;
                }
                else {
                    timeToDespawn = true;
                }
            }

            // Only the single-player or host side starts a capture; other peers learn of it from
            // tag 1.
            if (NetworkManager.IsSinglePlayerOrHost && !capturing && captureDeviceExists && !secondRate && Vector3.SqrMagnitude(position - captureDevicePosition) < CaptureDistanceSqr)
            {
                capturing = true;
                captureState = State.Capturing;

                if (NetworkManager.IsMultiplayer)
                {
                    NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_PursuerSync, new object[] { new byte[] { 1 } });
                }
            }

            //Delta from pos correction
            if(NetworkManager.IsMultiplayerAndNotHost && deltaCorrectionRemaining > 0)
            {
                float deltaToUse = Time.deltaTime;
                if (deltaCorrectionRemaining < deltaToUse)
                    deltaToUse = deltaCorrectionRemaining;

                 deltaCorrectionRemaining -= deltaToUse;

                transform.position += (netPositionDelta * deltaToUse);
            }


            // When the pursuer target is what the main player's GetTarget returns, the aim point
            // drops 1.5 units.
            if(EntityManager.MainPlayer.GetTarget() == pursuerTarget)
            {
                pursuerPosition.y -= 1.5f;
            }
            else
            {
                pursuerPosition.y -= 0;
            }
            

            // Heading uses only the horizontal plane, and height is chased separately at up to 2
            // units per second times speedMod, so the ghost climbs or sinks without pitching; with
            // dirY = -3 and deltaTime 0.02 it moves down 0.04.
            Vector3 rotationDirection = pursuerPosition - position;
            var dirY = rotationDirection.y;
            rotationDirection.y = 0.0f;
            rotationDirection.Normalize();
            var moveSpeed = Time.deltaTime * 2.0f * speedMod;
            var moveSign = Mathf.Sign(dirY);
            var moveMag = Mathf.Min(Mathf.Abs(dirY), moveSpeed);
            Quaternion targetRotation = Quaternion.LookRotation(rotationDirection);
            // Caps turning per frame; at 90 degrees per second and deltaTime 0.02 the ghost turns
            // at most 1.8 degrees.
            rotation = Quaternion.RotateTowards(rotation, targetRotation, currentRotationSpeed * Time.deltaTime * rotationSpeedMod);
            transform.rotation = rotation;

            velocity = transform.forward * currentSpeed * speedMod;

            if (!capturing && !timeToDespawn)
            {
                transform.Translate(0, moveSign * moveMag, 0, Space.World);
                transform.Translate(velocity * Time.deltaTime, Space.World);

                // posSyncTime starts at 5, so the first host position message goes out once
                // Time.time passes 5 and then every 5 seconds. Byte 0 stays 0 because new arrays
                // are zero-filled, which Sync treats as a smoothed correction.
                if (NetworkManager.IsMultiplayerAndHost && posSyncTime < Time.time)
                {
                    posSyncTime = Time.time + 5f;

                    byte[] data = new byte[7];
                    JALVIRIOCompression.CompressVector3To6Bytes(transform.position, ref data, 1);

                    NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_PursuerSync, new object[] { data });
                }

            }
            else if (capturing)
            {
                if (!secondRate)
                    Beneath.ForceGuidingLight = false;
                // Flies straight at currentSpeed toward the device. Once it is within one frame's
                // step, the host snaps it there, captures and sends tag 2; clients wait at the
                // device for that message.
                rotationDirection = captureDevicePosition - transform.position;
                float d = rotationDirection.magnitude;
                rotationDirection /= d;
                if (d > currentSpeed * Time.deltaTime)
                {
                    transform.position += rotationDirection * currentSpeed * Time.deltaTime;
                }
                else if (NetworkManager.IsSinglePlayerOrHost)
                {
                    transform.position = captureDevicePosition;
                    captured = true;
                    captureDevice.DoCapture();
                    captureTime = 0;
                    captureState = State.Captured;
                    PTTRMusicManager.SetPursuerDistance(1000);

                    if (NetworkManager.IsMultiplayer)
                    {
                        NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_PursuerSync, new object[] { new byte[] { 2 } });
                    }

                }
            }
        }
        else
        {
            // One second after capture, the ghost records the captured death, shows the text and
            // deactivates, which runs OnDisable, then unlocks the achievement.
            if (!secondRate)
                Beneath.ForceGuidingLight = false;
            captureTime += Time.deltaTime;

            if (captureState == State.Captured && captureTime > 1)
            {
                captureState = State.Teleported;
                Beneath.SetSavedValue(Beneath.SavedValues.DeathCaptured, true);
                BeneathAreaUI.ShowPursuerCapturedText();
                gameObject.SetActive(false);
                PTTRMusicManager.SetPursuerDistance(1000);
                StatsManager.UnlockAchievement("Ghost Trap");
            }
        }
    }

    /// <summary>
    /// Must run before the capture check can fire; the position is cached, so later device movement
    /// isn't followed.
    /// </summary>
    public void SetCaptureDevice(PursuerCaptureDevice captureDevice)
    {
        this.captureDevice = captureDevice;
        captureDevicePosition = captureDevice.transform.position;
        captureDeviceExists = true;
    }


    public void SpawnEffect()
    {
        speedMod = 0;
        rotationSpeedMod = 0;
        StartCoroutine(SpawnEffectRoutine());
    }

    /// <summary>
    /// Phase one fades the global spawn intensity from 150 to 0 in about 3.3 seconds while the turn
    /// rate rises to half. Phase two brings speed from 0 to 1 and the turn rate from half to full
    /// over another 3.3 seconds. At t = 0.4 in phase one, intensity is 60 and rotationSpeedMod is
    /// 0.3.
    /// </summary>
    IEnumerator SpawnEffectRoutine()
    {
        Shader.SetGlobalFloat(StringSpawnIntensity, 150);
        var t = 1.0f;
        while (t > 0)
        {
            t -= Time.deltaTime * 0.3f;
            if (t < 0)
                t = 0;
            Shader.SetGlobalFloat(StringSpawnIntensity, t * 150);
            rotationSpeedMod = (1 - t) * 0.5f;
            yield return null;
        }

        t = 0;
        while (t < 1)
        {
            t += Time.deltaTime * 0.3f;
            if (t > 1)
                t = 1;
            rotationSpeedMod = 0.5f + t * 0.5f;
            speedMod = t;
            yield return null;
        }

        speedMod = 1;
        rotationSpeedMod = 1f;

    }

    /// <summary>
    /// Guarded by isDead so a ghost dies only once. Unity's Destroy takes effect at the end of the
    /// frame, so the tag 7 message after it is still sent through tnObject.
    /// </summary>
    public void Die(Vector3 dir)
    {
        if (!isDead)
        {
            if (!secondRate)
                Beneath.ForceGuidingLight = false;
            isDead = true;
            EntityManager.CreateDeadPursuer(transform.position, transform.rotation, dir);
            GameObject.Destroy(this.gameObject);

            if (NetworkManager.IsMultiplayer)
            {
                NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_PursuerSync, new object[] { new byte[] { 7 } });
            }
        }
    }

    public void SetToIdle()
    {
        secondRate = true;
        speedMod = 0;
    }

    /// <summary>
    /// The host tells other peers with tag 4. The heart sound starts, speed returns to full, and
    /// the collider is removed so the trigger can't fire again.
    /// </summary>
    public void GoAndKill()
    {
        //Extra safety
        if (NetworkManager.IsMultiplayerAndHost && tnObject)
        {
            NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_PursuerSync, new object[] { new byte[] { 4 } });
        }

        heartSound.SetActive(true);
        speedMod = 1;
        if (GetComponent<Collider>())
            GameObject.Destroy(GetComponent<Collider>());
    }

    /// <summary>
    /// A client asks the host with tag 5 instead of acting; the host, or a single player, runs
    /// GoAndKill at once. The collider is removed locally in both cases.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        PTTRPlayer player = other.GetComponent<PTTRPlayer>();
        if (player && player.health > 0)
        {
            if (NetworkManager.IsMultiplayerAndNotHost)
            {
                NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Host, false, null, tnObject, PTTRNet.RFC_PursuerSync, new object[] { new byte[] { 5 } });
            }
            else
            {
                GoAndKill();
            }

            GameObject.Destroy(GetComponent<Collider>());
        }
    }

    float posSyncTime = 5f;
    /// <summary>
    /// Tag 6 makes receivers jump straight to this position instead of smoothing toward it.
    /// </summary>
    public void SyncPosition()
    {
        byte[] data = new byte[7];
        JALVIRIOCompression.CompressVector3To6Bytes(transform.position, ref data, 1);
        data[0] = 6;

        NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_PursuerSync, new object[] { data });
    }

    private Vector3 originalPosition;
    private Quaternion rotation;

    [Skip]
    [RFC(140)]
    public void Sync(byte[] data)
    {
        if (data == null || data.Length == 0)
            return;

        if (data[0] == 0)
        {
            if (data.Length < 7)
                return;

            lastKnownPosition = JALVIRIOCompression.DecompressVector3From6Bytes(data, 1);

            netPositionDelta = lastKnownPosition - transform.position;

            deltaCorrectionRemaining = 1.0f;
        }
        else if (data[0] == 1)
        {
            capturing = true;
            captureState = State.Capturing;
        }
        else if (data[0] == 2)
        {
            transform.position = captureDevicePosition;
            captured = true;
            captureDevice.DoCapture();
            captureTime = 0;
            captureState = State.Captured;
            PTTRMusicManager.SetPursuerDistance(1000);
        }
        else if (data[0] == 3)
        {
            if (data.Length < 9)
                return;

            // A local ID targets the main player; otherwise the remote player's model is used if
            // it exists, and the target stays unchanged if it doesn't.
            lastTargetPlayer = BitConverter.ToUInt64(data, 1);

            if (lastTargetPlayer == NetworkManager.PlayerID)
            {
                pursuerTarget = EntityManager.MainPlayer;
            }
            else {

                if(NetworkManager.Instance.GetNetPlayer(lastTargetPlayer).netPlayerModel)
                {
                    pursuerTarget = NetworkManager.Instance.GetNetPlayer(lastTargetPlayer).netPlayerModel;
                }
            }
            return;
        }
        else if (data[0] == 4)
        {
            GoAndKill();
        }
        else if (data[0] == 5)
        {
            // On the host, GoAndKill also sends tag 4 to the other peers.
            GoAndKill();
            GameObject.Destroy(GetComponent<Collider>());
        }
        else if (data[0] == 6)
        {
            if (data.Length < 7)
                return;

            transform.position = JALVIRIOCompression.DecompressVector3From6Bytes(data, 1);
            return;
        }
        else if (data[0] == 7)
        {
            // Receivers play the death sound at the ghost's position rather than creating a dead
            // pursuer, then destroy it.
            if (!isDead)
            {
                isDead = true;
                JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("PursuerDeath"), transform.position);

                GameObject.Destroy(this.gameObject);
            }
        }
    }


    /// <summary>
    /// Fetched in both Awake and OnEnable; messages are sent only through this object.
    /// </summary>
    TNet.TNObject tnObject;
}
