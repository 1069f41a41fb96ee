/*
 * Moves a projectile in one of three ways: a straight line at constant velocity, a seeker that
 * turns toward a target at a capped rate, or an arc bomb that follows a curve from its start to a
 * fixed target over a distance-scaled lifetime. FixedUpdate moves the rigidbody and raycasts each
 * step's segment. CollisionResponse, reached from that raycast or from OnCollisionEnter, picks a
 * reaction by the hit object's layer. Hits never destroy the object directly: they set the destroy
 * counter, and Update then counts it down, detaches or releases child effects, spawns
 * createOnDestroy objects and destroys the object. Hit sounds are rate-limited through one
 * timestamp shared by all bullets.
 */
using UnityEngine;
using FMOD.Studio.Unity;

public class Bullet : MonoBehaviour
{
    [Beebyte.Obfuscator.Skip]
    public enum SoundType : int
    {
        None,
        FireBomb,
        FireBombSorcerer,
        CrossbowBolt,
        Fireball,
        GiantMageSeeker,
        Harpoon,
        MinionProjectile,
        NecromancerSeeker,
        PlayerWarlockSeeker,
        SpeargunSpear,
        TaserBullet,
        TeleporterProjectile,
        TentacleRangedArcProjectile,
        PiratePistolBullet,
        ShotgunShot,
        Cannonball,
        NailgunNail,
    }
    public SoundType soundType;

    /// <summary>
    /// Disabled in OnEnable. Start turns it on, on the play-collision-only layer, only when the
    /// holding character is not a player.
    /// </summary>
    public Collider otherCollider;

    public float speed = 50f;

    /// <summary>
    /// Seekers turn toward seekerTarget in LateUpdate. With no target and no arc, they fly straight
    /// like a plain bullet.
    /// </summary>
    public bool seeker;
    public float seekerRotationSpeed = 90f;
    public Transform seekerTarget;
    public Vector3 seekerTargetLocalOffset;
    /// <summary>
    /// Stays -1 unless set from outside. OnDestroy announces the seeker's removal to other peers
    /// only when it is zero or more.
    /// </summary>
    [System.NonSerialized] public short seekerID = -1;

    public bool arcBomb;
    public float arcBombMinDistance = 5f;
    public float arcBombMaxDistance = 30f;
    public float arcBombMinHeight = 1f;
    public float arcBombMaxHeight = 3f;
    public float arcBombMinTime = 2f;
    public float arcBombMaxTime = 2.8f;
    public AnimationCurve arcBombMinCurve;
    public AnimationCurve arcBombMaxCurve;
    /// <summary>
    /// World-space landing point, which must be set before SetArcValues reads it together with the
    /// launch position.
    /// </summary>
    public Vector3 arcBombTarget;
    private Vector3 arcBombStart;
    /// <summary>
    /// Where the launch distance falls between arcBombMinDistance and arcBombMaxDistance, from 0 to
    /// 1. SetArcValues sets it, and GetPositionAtArc blends height and curve with it.
    /// </summary>
    private float arcBombDistanceT;
    public bool arcBombPlayPreImpactSound;
    public string arcBombPreImpactSound;
    JALVIRIOSoundSourceOneShot preImpactSound;
    /// <summary>
    /// Set once the pre-impact sound has started, so LateUpdate starts it only once and Update
    /// stops it on destruction.
    /// </summary>
    bool hasPreImpactSound;

    /// <summary>
    /// At zero or less, HitEnemy uses the bullet up on its first enemy hit. A player hit in
    /// CollisionResponse sets it to zero, and only positive values let a bullet hurt a player.
    /// </summary>
    [System.NonSerialized] public float hitForce = 10f;
    private float age;
    public float lifetime = 5f;
    public bool hitOnOldAge;
    private int numHits;
    public int maxHits = 10;
    public float damage = 0.7f;
    /// <summary>
    /// Destruction countdown: -1 means live, and 0 means Update destroys on its next call. A
    /// positive value is first decremented once per Update, so an environment hit that sets 1
    /// destroys the bullet two Updates later. Impact-only work in CollisionResponse and
    /// FixedUpdate's raycast runs only while it is still negative.
    /// </summary>
    private int destroy = -1;
    [Space(10f)][System.NonSerialized] public Enemy lastEnemyHit;
    public float fireChance;
    public bool isFire;
    public bool destroyIfOwnerDies;
    public IEnemyTarget owner;
    public Transform stickInChild;
    public bool stickInChildOnSurface;
    public GameObject[] separateOnDestroy;
    public ParticleSystem[] stopAndDestroyParticlesOnDestroy;
    public GameObject[] createOnDestroy;
    /// <summary>
    /// Guards createOnDestroy so its objects spawn once, even though both CollisionResponse and
    /// Update call CreateDestroyObjects.
    /// </summary>
    private bool hasCreateOnDestroyObjects;
    [Space(10f)][System.NonSerialized] public bool doImpactCall;
    [System.NonSerialized] public WeaponGun.BulletImpacted bulletImpacted;
    [Space(10f)] public float knockbackForceMin;
    public float knockbackForceMax;
    public float knockbackBackForceMin;
    public float knockbackBackForceMax;
    private bool visualOnly;
    public WeaponBase parentWeapon;
    public VoxelWeapon[] voxelWeapons;
    public EnemyBulletHandler enemyBulletHandler;
    [Space(10f)] public bool createDecal;
    public Color decalColour = new Color(0.05f, 0.05f, 0.05f, 0.15f);
    public float decalSize = 0.1f;
    [Space(10f)] public bool createImpactEffect;
    public EntityManager.ImpactEffect impactEffect = EntityManager.ImpactEffect.Generic;
    [Space(10f)] public bool overrideSurfaceImpactEffect;

    [System.NonSerialized] public Vector3 velocity;
    /// <summary>
    /// Set by SetVelocity so Start keeps that velocity instead of using forward times speed.
    /// </summary>
    private bool velocitySet;

    /// <summary>
    /// Launch position. For a visual-only straight bullet it is also the position LateUpdate
    /// advances each frame.
    /// </summary>
    private Vector3 originalPosition;
    /// <summary>
    /// LateUpdate writes this rotation back each frame, so straight bullets keep their launch
    /// facing and seekers turn from their last heading.
    /// </summary>
    private Quaternion rotation;
    private Rigidbody thisRigidbody;

    [SerializeField] protected bool isColliderEnabled;
    protected float environmentCollisionTime = -10f;
    protected float timeBeforeCanEnviroCollide = 0.05f;
    protected JALVIRIOSoundSourceOneShot inFlightSound;
    /// <summary>
    /// Start of each physics step's segment, advanced only while the bullet is live.
    /// </summary>
    private Vector3 previousPos;

    /// <summary>
    /// Shared by every bullet: the real time of the last hit sound played, so hit sounds from all
    /// bullets are rate-limited together. The starting value of -10 lets the first hit play.
    /// </summary>
    protected static float LastHitSound = -10f;

    public bool IsVisualOnly()
    {
        return visualOnly;
    }

    private void OnEnable()
    {
        // The extra collider stays off until Start decides from the holder whether it is needed.
        if (otherCollider)
        {
            otherCollider.enabled = false;
        }
    }

    public void SetVelocity(Vector3 velocity)
    {
        // Becomes the launch velocity only when called before Start. Index 0 of voxelWeapons is
        // read, so the array must not be empty.
        velocitySet = true;
        this.velocity = velocity;

        if (voxelWeapons[0])
        {
            voxelWeapons[0].BulletUpdate();
        }
    }

    private void Start()
    {
        thisRigidbody = GetComponent<Rigidbody>();

        originalPosition = transform.position;
        rotation = transform.rotation;
        if (!velocitySet)
        {
            velocity = transform.forward * speed;
        }

        previousPos = originalPosition;


        if (soundType != SoundType.None)
        {
            inFlightSound = JALVIRIOSoundManager.PlayOneShotSimple(WeaponSoundData.SoundProjectileInFlight, transform.position, transform, true, WeaponSoundData.ProjectileInFlightParams, WeaponSoundData.GetProjectileInFlightValues(soundType), true);
        }


        // Without a holding character there is no owner to watch, so the flag is cleared.
        // Otherwise Update would see a null owner and destroy the bullet at once.
        if (destroyIfOwnerDies)
        {
            if (parentWeapon == null || parentWeapon.characterHolding == null)
            {
                destroyIfOwnerDies = false;
            }
            else
            {
                owner = parentWeapon.characterHolding;
            }
        }

        // Bullets fired by a non-player holder also switch on otherCollider.
        if (parentWeapon != null && parentWeapon.characterHolding != null)
        {
            if (!parentWeapon.characterHolding.IsAPlayer())
            {
                otherCollider.gameObject.layer = LayerManager.PlayCollisionOnlyLayer;
                otherCollider.enabled = true;
            }
        }
    }

    private void Update()
    {
        if (voxelWeapons[0])
        {
            voxelWeapons[0].BulletUpdate();
        }

        // A dead or missing owner sets destroy to 0, so the branch below destroys the bullet in
        // this same call.
        if (destroyIfOwnerDies)
        {
            if (owner == null || owner.IsDead())
            {
                destroy = 0;
            }
        }


        // Visual-only bullets skip the countdown: any non-negative value destroys them at once.
        if (destroy > 0 && !visualOnly)
        {
            destroy--;
        }
        else if (destroy == 0 || (visualOnly && destroy >= 0))
        {
            // Children listed here are unparented first, so the Destroy below leaves them in the
            // scene.
            int separateCount = separateOnDestroy.Length;
            for (int i = 0; i < separateCount; i++)
            {
                separateOnDestroy[i].transform.SetParent(null);
            }

            // Listed particle systems stop emitting and get a DestroySelf with 7 seconds, so they
            // are not removed together with the bullet.
            int stopCount = stopAndDestroyParticlesOnDestroy.Length;
            for (int i = 0; i < stopCount; i++)
            {
                var emission = stopAndDestroyParticlesOnDestroy[i].emission;
                emission.enabled = false;

                DestroySelf destroySelf = stopAndDestroyParticlesOnDestroy[i].gameObject.AddComponent<DestroySelf>();
                destroySelf.SetLifetime(7f);
            }


            CreateDestroyObjects();

            if (hasPreImpactSound && preImpactSound != null)
            {
                preImpactSound.Stop(true);
                hasPreImpactSound = false;
            }

            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        // Only a live seeker with a network ID tells other peers about its destruction.
        // Visual-only copies send nothing.
        if (!visualOnly && seeker)
        {
            if (seekerID >= 0 && NetworkManager.IsMultiplayer)
            {
                NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.TwoByteArray(seekerID, PTTRNet.MessageTypeSeekerBulletDestroy), PTTRNet.MessageTypeSeekerBulletDestroy);
            }
        }

        // The in-flight sound follows this transform, so it is stopped here however the bullet
        // ends.
        if (inFlightSound != null)
        {
            inFlightSound.Stop(true);
        }
        inFlightSound = null;
    }

    /// <summary>
    /// Spawns each createOnDestroy prefab at the bullet, facing back along its velocity, at most
    /// once per bullet.
    /// </summary>
    private void CreateDestroyObjects()
    {
        if (!hasCreateOnDestroyObjects)
        {
            hasCreateOnDestroyObjects = true;

            int createCount = createOnDestroy.Length;
            for (int i = 0; i < createCount; i++)
            {
                Instantiate(createOnDestroy[i], transform.position, Quaternion.LookRotation(-velocity.normalized));
            }
        }
    }

    private void FixedUpdate()
    {
        // Arc bombs take their position from the arc at the fraction of lifetime flown: with age 1
        // and lifetime 2.4, t is about 0.42. Age advances in LateUpdate, not here.
        if (arcBomb)
        {
            float t = Mathf.Clamp01(age / lifetime);
            Vector3 pos = GetPositionAtArc(arcBombStart, arcBombTarget, t);
            thisRigidbody.MovePosition(pos);

            // Visual-only copies also write the transform directly.
            if (visualOnly)
            {
                transform.position = pos;
            }
        }
        else if (!visualOnly)
        {
            if (thisRigidbody)
            {
                // Straight bullets step from previousPos, not the current transform, by velocity
                // times the step time. At speed 50 and a 0.02 s step, that is 1 unit.
                Vector3 pos = previousPos + (velocity * Time.deltaTime);
                thisRigidbody.MovePosition(pos);


                // Raycasting the step's segment catches thin environment colliders that a fast
                // bullet would pass between steps. Once destroy is set, previousPos stops
                // advancing, so each later step targets the same point and no ray is cast.
                if (destroy < 0)
                {
                    Vector3 dif = pos - previousPos;
                    float magnitude = dif.magnitude;
                    RaycastHit hitInfo;
                    if (Physics.Raycast(previousPos, dif / magnitude, out hitInfo, magnitude, LayerManager.BulletEnviroCollisionMask))
                    {
                        CollisionResponse(hitInfo.point, hitInfo.normal, hitInfo.collider);
                    }
                    previousPos = thisRigidbody.position;
                }
            }
        }
    }

    private void LateUpdate()
    {
        // Moves the transform by velocity each frame when nothing else moves it: no rigidbody
        // movement in FixedUpdate and no visual-only movement below.
        if (!visualOnly && !thisRigidbody)
        {
            Vector3 newPos = transform.position + (velocity * Time.deltaTime);
            transform.position = newPos;
        }

        // Age drives the arc position, the timing of the pre-impact sound, and expiry.
        age += Time.deltaTime;
        if (age >= lifetime)
        {
            // Without hitOnOldAge the bullet is destroyed directly, which skips Update's path: no
            // separation, no particle release and no createOnDestroy objects.
            if (!hitOnOldAge)
            {
                Destroy(gameObject);
                return;
            }

            // An expiring arc bomb looks for a sound surface from half a unit above to one unit
            // below its position. The last argument is true only when that ray hits.
            if (arcBomb)
            {
                Vector3 rayStart = transform.position + (Vector3.up * 0.5f);

                RaycastHit hitInfo;
                SoundSurface.SurfaceType surfaceType = LevelSetup.DefaultSurfaceType;
                if (Physics.Raycast(rayStart, Vector3.down, out hitInfo, 1.5f, (int)JALVIRIOSoundManager.SoundSurfaceLayerMask))
                {
                    SoundSurface soundSurface = hitInfo.collider.GetComponent<SoundSurface>();
                    if (soundSurface)
                    {
                        surfaceType = soundSurface.surfaceType;
                    }

                    PlayProjectileHit(WeaponSoundData.GetProjectileHitValues(soundType, false, surfaceType, true));
                }
                else
                {
                    PlayProjectileHit(WeaponSoundData.GetProjectileHitValues(soundType, false, surfaceType, false));
                }
            }
            else
            {
                PlayProjectileHit(WeaponSoundData.GetProjectileHitValues(soundType, false, SoundSurface.SurfaceType.None, false));
            }

            // Expiry with a hit goes through Update, so the destroy effects run.
            destroy = 0;
        }
        else
        {
            // Straight flight, including a seeker whose target is gone: the stored rotation is
            // reapplied, and only visual-only copies are moved here.
            if (!arcBomb && (!seeker || seekerTarget == null))
            {
                if (visualOnly)
                {
                    originalPosition += velocity * Time.deltaTime;
                    transform.position = originalPosition;
                }
                transform.rotation = rotation;
            }
            else if (seeker)
            {
                Vector3 direction;

                if (seekerTarget)
                {
                    direction = (seekerTarget.position - transform.position).normalized;
                }
                else
                {
                    direction = transform.forward;
                }


                Quaternion lookRotation = Quaternion.LookRotation(direction);
                rotation = Quaternion.RotateTowards(rotation, lookRotation, seekerRotationSpeed * Time.deltaTime);
                transform.rotation = rotation;
                velocity = transform.forward * speed;

                if (visualOnly)
                {
                    transform.Translate(velocity * Time.deltaTime, Space.World);
                }
            }
            else if (arcBomb)
            {
                // The warning sound starts once, when the remaining flight time drops under
                // SoundSettings.ArcBombIncomingSoundOffset.
                if (!hasPreImpactSound && arcBombPlayPreImpactSound && age > (lifetime - SoundSettings.ArcBombIncomingSoundOffset))
                {
                    preImpactSound = JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(arcBombPreImpactSound), transform.position, transform, false, null, null, true);
                    hasPreImpactSound = true;
                }

                Vector3 currentPos = transform.position;
                // Facing looks 0.2 seconds ahead on the arc. The bullet turns only when that point
                // is more than 0.05 units away, which avoids a rotation from a near-zero
                // direction.
                float finalT = Mathf.Clamp01((age + 0.2f) / lifetime);
                Vector3 finalPos = GetPositionAtArc(arcBombStart, arcBombTarget, finalT);
                if (PrideTor.DistanceSqr(currentPos, finalPos) > 0.0025f)
                {
                    transform.rotation = Quaternion.LookRotation((finalPos - currentPos).normalized);
                }
            }
        }
    }

    public void DestroyNextFrame()
    {
        // Setting 0 lets the next Update run the full destroy path with its effects.
        destroy = 0;
    }

    /// <summary>
    /// Visual-only copies lose their VoxelWeapon components, on the bullet and on its children.
    /// They also stop counting down destroy and stop raycasting each step.
    /// </summary>
    public void MakeVisualOnly()
    {
        visualOnly = true;

        for (int i = 0; i < voxelWeapons.Length; i++)
        {
            if (voxelWeapons[i])
            {
                Destroy(voxelWeapons[i]);
            }
        }

        VoxelWeapon[] childVoxelWeapons = GetComponentsInChildren<VoxelWeapon>();
        foreach (VoxelWeapon voxelWeapon in childVoxelWeapons)
        {
            Destroy(voxelWeapon);
        }
    }

    /// <summary>
    /// Call after arcBombTarget is set; the launch position comes from the transform. With the
    /// default ranges, a 17.5-unit throw gives arcBombDistanceT 0.5 and a lifetime of 2.4 seconds.
    /// </summary>
    public void SetArcValues()
    {
        arcBombStart = transform.position;

        float distance = PrideTor.Distance(arcBombStart, arcBombTarget);
        arcBombDistanceT = PrideTor.InverseLerpClamped(arcBombMinDistance, arcBombMaxDistance, distance);

        this.lifetime = PrideTor.Lerp(arcBombMinTime, arcBombMaxTime, arcBombDistanceT);
    }

    /// <summary>
    /// Counts an enemy hit and returns true when the bullet is used up. With maxHits 10 the tenth
    /// hit uses it up, and with hitForce at zero the first one does.
    /// </summary>
    public bool HitEnemy(Enemy enemy)
    {
        numHits++;
        if (numHits >= maxHits || hitForce <= 0f)
        {
            destroy = 0;
            return true;
        }
        else
        {
            return false;
        }
    }


    /// <summary>
    /// Only the first contact is used for the response.
    /// </summary>
    private void OnCollisionEnter(Collision collisionInfo)
    {
        ContactPoint contact = collisionInfo.GetContact(0);
        Vector3 point = contact.point;
        Vector3 normal = contact.normal;
        Collider collider = collisionInfo.collider;
        CollisionResponse(point, normal, collider);
    }

    /// <summary>
    /// Picks the reaction from the hit object's layer. Character hits matter only when an
    /// enemy-held weapon's bullet hits a player. Environment layers end the bullet with destroy 1,
    /// and unused-weapon layers break or push the weapon without stopping the bullet.
    /// </summary>
    private void CollisionResponse(Vector3 point, Vector3 normal, Collider hitCollider)
    {
        GameObject hitObject = hitCollider.gameObject;
        int hitLayer = hitObject.layer;

        if (hitLayer == LayerManager.CharactersLayer)
        {
            if (parentWeapon && hitForce > 0f)
            {
                if (parentWeapon.characterHolding is Enemy)
                {
                    PTTRPlayer player = hitObject.GetComponent<PTTRPlayer>();
                    if (player)
                    {
                        // hitForce is zeroed before the report, so this bullet cannot hit a player
                        // again.
                        hitForce = 0f;

                        destroy = 0;

                        ((Enemy)parentWeapon.characterHolding).BulletHitPlayer(player);

                        PlayProjectileHit(WeaponSoundData.GetProjectileHitValues(soundType, true, SoundSurface.SurfaceType.Flesh, false));
                        if (NetworkManager.IsMultiplayer)
                        {
                            // Other peers receive the sound type and position, so they can play
                            // the same hit sound.
                            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.PosByteArray((byte)soundType, transform.position, PTTRNet.MessageTypeProjectileHitPlayer), PTTRNet.MessageTypeProjectileHitPlayer);
                        }

                        if (isFire)
                        {
                            player.FireDamage();
                        }
                    }
                }
            }
        }
        else if (hitLayer == LayerManager.DefaultLayer)
        {
            bool isAllowed = true;
            // Objects carrying a voxel element get no response here.
            if (VoxelElement.DoesGameObjectHaveVoxelElement(hitObject))
            {
                isAllowed = false;
            }


            if (isAllowed)
            {
                // The decal, stuck child and impact effect happen only on the first impact.
                if (createDecal && destroy < 0)
                {
                    ApplyDecal(point, normal, hitCollider, false);
                }


                if (destroy < 0)
                {
                    if (stickInChild)
                    {
                        stickInChild.SetParent(null, true);
                        stickInChild.gameObject.SetActive(true);

                        if (stickInChildOnSurface)
                        {
                            stickInChild.transform.position = point;
                        }
                    }

                    if (createImpactEffect)
                    {
                        EntityManager.CreateImpactEffect(point, Quaternion.LookRotation(normal), impactEffect, true);
                    }
                }

                // Setting 1 rather than 0 keeps the bullet alive for one more Update before
                // destruction.
                destroy = 1;
                CreateDestroyObjects();

                FindSurfaceAndPlayHitSound(point, normal);


                Rigidbody hitRigidbody = hitCollider.attachedRigidbody;
                if (hitRigidbody)
                {
                    // Pushes a loose rigidbody along the bullet's facing with speed times this
                    // bullet's mass, so this path needs the bullet's own rigidbody.
                    hitRigidbody.AddForceAtPosition(transform.forward * speed * thisRigidbody.mass, point);
                }
            }
        }
        else if (hitLayer == LayerManager.UnusedWeaponLayer || hitLayer == LayerManager.UnusedWeaponCollidableLayer)
        {
            Weapon hitWeapon = hitCollider.GetComponent<Weapon>();
            if (!hitWeapon)
            {
                WeaponChild hitWeaponChild = hitCollider.GetComponent<WeaponChild>();
                if (hitWeaponChild)
                {
                    hitWeapon = hitWeaponChild.parentWeapon;
                }
            }

            // Breakable weapons break toward the bullet's facing. Other weapons get the same push
            // as on the default layer.
            if (hitWeapon && hitWeapon.breakWhenShot)
            {
                hitWeapon.BreakFromShot(transform.forward);
            }
            else
            {
                Rigidbody hitRigidbody = hitCollider.attachedRigidbody;
                if (hitRigidbody)
                {
                    hitRigidbody.AddForceAtPosition(transform.forward * speed * thisRigidbody.mass, point);
                }
            }
        }
        else if (hitLayer == LayerManager.StaticDefaultLayer)
        {
            // Same as the default layer, except the decal skips the layer lookup and no push is
            // applied. All of it happens only on first impact.
            if (destroy < 0)
            {
                if (createDecal && destroy < 0)
                {
                    ApplyDecal(point, normal, hitCollider, true);
                }

                if (stickInChild)
                {
                    stickInChild.SetParent(null, true);
                    stickInChild.gameObject.SetActive(true);

                    if (stickInChildOnSurface)
                    {
                        stickInChild.transform.position = point;
                    }
                }

                if (createImpactEffect)
                {
                    EntityManager.CreateImpactEffect(point, Quaternion.LookRotation(normal), impactEffect, true);
                }

                destroy = 1;
                CreateDestroyObjects();

                FindSurfaceAndPlayHitSound(point, normal);
            }
        }
        else if (hitLayer == LayerManager.StaticDefaultNoParticlesLayer)
        {
            // This layer gets no decal, stuck child or impact effect. It only ends the bullet and
            // plays the surface sound.
            if (destroy < 0)
            {
                destroy = 1;
                CreateDestroyObjects();

                FindSurfaceAndPlayHitSound(point, normal);
            }
        }
    }

    private void FindSurfaceAndPlayHitSound(Vector3 point, Vector3 normal)
    {
        // The ray starts one unit in front of the surface and points back against the normal,
        // through the impact point to find a sound surface.
        Vector3 rayStart = point + normal;

        RaycastHit hitInfo;
        SoundSurface.SurfaceType surfaceType = LevelSetup.DefaultSurfaceType;
        // A 1.5-unit ray starting one unit out reaches half a unit behind the surface. When no
        // SoundSurface is found, the level's default type is used.
        if (Physics.Raycast(rayStart, -normal, out hitInfo, 1.5f, (int)JALVIRIOSoundManager.SoundSurfaceLayerMask))
        {
            SoundSurface soundSurface = hitInfo.collider.GetComponent<SoundSurface>();
            if (soundSurface)
            {
                surfaceType = soundSurface.surfaceType;
            }
        }
        PlayProjectileHit(WeaponSoundData.GetProjectileHitValues(soundType, false, surfaceType, true));
    }

    public void PlayProjectileHit(float[] paramValues)
    {
        // Real time keeps the throttle independent of time scale. A hit that comes sooner than
        // SoundSettings.ProjectileHitMinSoundFrequency after the last played one, from any bullet,
        // is silent.
        float realTime = Time.realtimeSinceStartup;
        if (realTime - LastHitSound > SoundSettings.ProjectileHitMinSoundFrequency)
        {
            LastHitSound = realTime;

            JALVIRIOSoundManager.PlayOneShotSimple(WeaponSoundData.SoundProjectileHit, transform.position, null, true, WeaponSoundData.ProjectileHitParams, paramValues, false);
        }

        // The impact callback runs even when the sound was throttled.
        if (doImpactCall)
        {
            bulletImpacted.Invoke(transform.position);
        }
    }

    public void ApplyDecal(Vector3 point, Vector3 normal, Collider decalCollider, bool knownStatic)
    {
        // Static geometry always takes the global decal path. Other colliders prefer the decal
        // system on them unless it is full or set to be ignored, and otherwise fall back to the
        // global path.
        if (knownStatic || decalCollider.gameObject.layer == LayerManager.StaticDefaultLayer)
        {
            BloodDecalsManager.CreateDecal(point, normal, decalCollider, decalColour, decalSize);
        }
        else
        {
            bool decal = false;

            PTTRDecalSystem decalSystem = decalCollider.GetComponent<PTTRDecalSystem>();
            if (decalSystem)
            {
                // Decals go into the parent system, not the one on the hit collider.
                decalSystem = decalSystem.ParentSystem;
                if (!decalSystem.atCapacity && !decalSystem.ignoreThis)
                {
                    BloodDecalsManager.CreateDecalInSystem(decalSystem, point, normal, decalSystem.transform, decalColour, decalSize);
                    decal = true;
                }
            }

            if (!decal)
            {
                BloodDecalsManager.CreateDecal(point, normal, decalCollider, decalColour, decalSize);
            }
        }
    }

    public void SetParentWeapon(Weapon parentWeapon)
    {
        this.parentWeapon = parentWeapon;
        // Copies the weapon's hitForce and links each voxel weapon to the same weapon, so every
        // voxelWeapons entry must be non-null.
        this.hitForce = this.parentWeapon.hitForce;

        int voxelWeaponsCount = voxelWeapons.Length;
        for (int i = 0; i < voxelWeaponsCount; i++)
        {
            voxelWeapons[i].parentWeapon = parentWeapon;
            voxelWeapons[i].hasParentWeapon = true;
        }
    }

    /// <summary>
    /// Height above the landing point is height times the blended curve, plus the remaining share
    /// of the start-to-end drop. With start.y 2, end.y 0, t 0.5, arcBombDistanceT 0,
    /// arcBombMinHeight 1 and arcBombMinCurve(0.5) = 1, y is 0 + 1 + 1 = 2.
    /// </summary>
    private Vector3 GetPositionAtArc(Vector3 start, Vector3 end, float t)
    {
        float startHeightDifference = (start.y - end.y) * (1f - t);

        Vector3 currentPos = new Vector3();

        float minCurveHeight = arcBombMinCurve.Evaluate(t);
        float maxCurveHeight = arcBombMaxCurve.Evaluate(t);

        float height = PrideTor.Lerp(arcBombMinHeight, arcBombMaxHeight, arcBombDistanceT);
        float curveDistance = PrideTor.Lerp(minCurveHeight, maxCurveHeight, arcBombDistanceT);

        // Horizontal position moves linearly from start to end with t.
        currentPos.x = PrideTor.Lerp(start.x, end.x, t);
        // The result is in world space: y includes end.y. The gizmo targets use y =
        // 0.
        currentPos.y = end.y + height * curveDistance + startHeightDifference;
        currentPos.z = PrideTor.Lerp(start.z, end.z, t);


        return currentPos;
    }

    /// <summary>
    /// In edit mode only, draws the shortest and longest arcs, 10 segments each, toward targets
    /// along world forward at ground height. It overwrites arcBombDistanceT with 0 and then with 1.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (!Application.isPlaying)
        {
            if (arcBomb)
            {
                Gizmos.color = Color.yellow;

                int iterationCount = 10;
                Vector3 lastPos = transform.position;
                arcBombDistanceT = 0f;
                for (int i = 0; i < iterationCount; i++)
                {
                    float t = ((i + 1) / (float)iterationCount);
                    Vector3 target = transform.position + (Vector3.forward * arcBombMinDistance);
                    target.y = 0f;
                    Vector3 currentPos = GetPositionAtArc(transform.position, target, t);

                    Gizmos.DrawLine(lastPos, currentPos);

                    lastPos = currentPos;
                }


                lastPos = transform.position;
                arcBombDistanceT = 1f;
                for (int i = 0; i < iterationCount; i++)
                {
                    float t = ((i + 1) / (float)iterationCount);
                    Vector3 target = transform.position + (Vector3.forward * arcBombMaxDistance);
                    target.y = 0f;
                    Vector3 currentPos = GetPositionAtArc(transform.position, target, t);

                    Gizmos.DrawLine(lastPos, currentPos);

                    lastPos = currentPos;
                }
            }
        }
    }
}
