/*
 * Trigger zone that lets a living player switch to this zone's class by pressing the pick-up
 * button while inside. Entering shows the class info panel and exiting hides it, both skipped in
 * UGC. Use, enter and exit each play a sound and send SendSoundClassSelector code 0, 1 or 2.
 * Outside UGC, an upgraded class swaps classType to its upgrade and recolours the particles; this
 * is checked at start, on entry, and every 2 to 3 seconds while the zone is empty. Prompt texts
 * are rebuilt on every localisation event.
 */
using UnityEngine;

public class ClassSelectZone : MonoBehaviour
{
    public const string SoundClassSelectorUse = "ClassSelect";
    public const string SoundClassSelectorEnter = "ClassSelectEnter";
    public const string SoundClassSelectorExit = "ClassSelectExit";

    public ClassInfoUI classInfoUI;
    public PTTRPlayer.PlayerClass classType;
    public Animator animator;

    private bool playerIsInside;
    private string interactionText;
    private string interactionTextSelected;

    public ParticleSystem upgradeParticleThing;
    [ColorUsage(true, true)]
    public Color upgradeParticleColour;
    private bool isUpgraded;
    private float checkUpgradeTime = 5f;

    private void OnEnable()
    {
        // Removing before adding keeps a single subscription even if OnEnable runs more than once.
        I2.Loc.LocalizationManager.OnLocalizeEvent -= OnLocalize;
        I2.Loc.LocalizationManager.OnLocalizeEvent += OnLocalize;
    }

    private void OnDisable()
    {
        I2.Loc.LocalizationManager.OnLocalizeEvent -= OnLocalize;
    }

    public void OnLocalize()
    {
        interactionText = LocalisationManager.Translate("become a") + " " + LocalisationManager.UppercaseFirst(LocalisationManager.Translate(PTTRPlayer.PlayerClassEnumNames[(int)classType]));
        interactionTextSelected = LocalisationManager.Translate("You are a") + " " + LocalisationManager.UppercaseFirst(LocalisationManager.Translate(PTTRPlayer.PlayerClassEnumNames[(int)classType]));
    }

    private void Start()
    {
        // The animator trigger uses the base class name, because it is set before any upgrade swap
        // replaces classType.
        animator.SetTrigger(PTTRPlayer.PlayerClassEnumNames[(int)classType]);

        // The upgrade swap happens before OnLocalize, so the first prompt already names the
        // upgraded class.
        if (!GameManager.IsUGC && Beneath.IsClassUpgraded(classType))
        {
            isUpgraded = true;
            ParticleSystem.MainModule mainThing = upgradeParticleThing.main;
            mainThing.startColor = upgradeParticleColour;
            classType = PTTRPlayer.GetClassUpgrade(classType);
        }

        OnLocalize();
    }

    private void Update()
    {
        if (playerIsInside)
        {
            // The prompt and input apply only when the player is not already this class; otherwise
            // the selected-state text is shown.
            if (CharacterManager.player.playerClass != classType)
            {
                if (!string.IsNullOrEmpty(interactionText))
                {
                    InteractUI.ShowInteract(interactionText);
                }
                if (InputSystem.GetButtonDown(InputSystem.ActionPickUp))
                {
                    // Outside UGC, the choice is applied with true, stored as
                    // Beneath.CurrentClass, written to saved values, and HasUnsavedChanges is
                    // raised. In UGC it is applied with false and nothing is saved.
                    if (!GameManager.IsUGC)
                    {
                        CharacterManager.player.SetPlayerClass(classType, true);

                        Beneath.CurrentClass = classType;
                        Beneath.SetSavedValue(Beneath.SavedValues.CurrentClass, (int)Beneath.CurrentClass);
                    }
                    else
                    {
                        CharacterManager.player.SetPlayerClass(classType, false);
                    }

                    EntityManager.CreateClassChangeEffect(transform.position, transform.rotation, true);

                    JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundClassSelectorUse), CameraManager.MainCameraTransform().position, null, false, null, null, false, false, null);
                    CharacterManager.player.SendSoundClassSelector(0u);

                    if (!GameManager.IsUGC)
                    {
                        Beneath.HasUnsavedChanges = true;
                    }
                }
            }
            else if (!string.IsNullOrEmpty(interactionTextSelected))
            {
                InteractUI.ShowInteract(interactionTextSelected, true);
            }

            // Rotate
            Vector3 forwardDirection = transform.forward;
            // Turns the player toward the zone's forward direction flattened onto the horizontal
            // plane, at up to 250 degrees per second. A forward pointing straight up or down has
            // no horizontal part and is skipped.
            forwardDirection.y = 0f;
            float forwardMagnitude = forwardDirection.magnitude;
            if (forwardMagnitude > Mathf.Epsilon)
            {
                forwardDirection /= forwardMagnitude;
                CharacterManager.player.SetRotation(Quaternion.RotateTowards(CharacterManager.player.transform.rotation, Quaternion.LookRotation(forwardDirection), Time.deltaTime * 250f));
            }
        }
        else if (!GameManager.IsUGC && !isUpgraded && Time.time > checkUpgradeTime)
        {
            // Polling is spread out by a random 2 to 3 second delay and stops once isUpgraded is
            // set.
            checkUpgradeTime = Time.time + UnityEngine.Random.Range(2f, 3f);
            if (Beneath.IsClassUpgraded(classType))
            {
                UpdateClass();
            }
        }
    }

    /// <summary>
    /// Re-checks the upgrade state, swaps classType to its upgrade when one applies, and always
    /// refreshes the prompt texts.
    /// </summary>
    public void UpdateClass()
    {
        if (Beneath.IsClassUpgraded(classType))
        {
            isUpgraded = true;
            ParticleSystem.MainModule mainThing = upgradeParticleThing.main;
            mainThing.startColor = upgradeParticleColour;
            classType = PTTRPlayer.GetClassUpgrade(classType);
        }
        OnLocalize();
    }

    private void OnTriggerEnter(Collider other)
    {
        PTTRPlayer player = other.GetComponent<PTTRPlayer>();
        // Only a collider carrying a PTTRPlayer with health above zero counts.
        if (player && player.health > 0f)
        {
            if (!GameManager.IsUGC)
            {
                if (Beneath.IsClassUpgraded(classType))
                {
                    UpdateClass();
                }

                // The panel's data comes from PTTRPlayer.classes, indexed by classType, which may
                // already be the upgraded class.
                classInfoUI.SetToClass(PTTRPlayer.classes[(int)classType], classType);
                classInfoUI.Show();
            }

            playerIsInside = true;

            JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundClassSelectorEnter), CameraManager.MainCameraTransform().position, null, false, null, null, false, false, null);
            CharacterManager.player.SendSoundClassSelector(1u);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        PTTRPlayer player = other.GetComponent<PTTRPlayer>();
        if (player && player.health > 0f)
        {
            if (!GameManager.IsUGC)
            {
                classInfoUI.Hide();
            }
            playerIsInside = false;

            JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundClassSelectorExit), CameraManager.MainCameraTransform().position, null, false, null, null, false, false, null);
            CharacterManager.player.SendSoundClassSelector(2u);
        }
    }
}
