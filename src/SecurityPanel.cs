/*
 * Shows a door's access state on material slot 5 of the first child renderer. It displays the
 * access-level material by default, and approved or denied when those methods are called.
 * showingMaterial holds 0 to 3 for a level, 4 for approved and 5 for denied. On Start, the panel
 * registers with the door and locks it when Beneath.Rank is below accessLevel.
 */
using UnityEngine;

public class SecurityPanel : MonoBehaviour
{
	public Material level1;
	public Material level2;
	public Material level3;
	public Material approved;
	public Material denied;
	private int showingMaterial;
	private float timeShowingApprovedOrDenied;
	private float timeToShowApprovedOrDenied = 1f;
	public SlidingDoors door;
    public int accessLevel = 1;

    private void Start()
    {
	    if (door)
	    {
		    door.securityPanel = this;
		    if (Beneath.Rank < accessLevel)
		    {
			    door.locked = true;
		    }
	    }
	    SetMaterialToAccessLevel();
    }

    private void Update()
	{
		// Level displays never time out; only approved (4) or denied (5) continue past this check.
		if (showingMaterial <= 3)
			return;

		// The timer pauses while a character is in the door's range. The panel reverts once more
		// than one second has passed without one.
		if (!door.IsACharacterInRange())
		{
			timeShowingApprovedOrDenied += Time.deltaTime;
		}

		if (timeShowingApprovedOrDenied <= timeToShowApprovedOrDenied)
			return;

		if (accessLevel > 0)
		{
			JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("Access_Revert"), transform.position);
		}
		SetMaterialToAccessLevel();
	}

	public void SetMaterialToAccessLevel()
	{
        var sharedMaterials = this.GetComponentInChildren<Renderer>().sharedMaterials;
        // Level 0 shows approved, levels 1 and 2 show their own materials, and any other value
        // shows level3; the edited array is then assigned back to apply it.
        sharedMaterials[5] = accessLevel == 0 ? approved : accessLevel == 1 ? level1 : accessLevel == 2 ? level2 : level3;
		showingMaterial = accessLevel;
        this.GetComponentInChildren<Renderer>().sharedMaterials = sharedMaterials;
	}

	public void Approved()
	{
        var sharedMaterials = this.GetComponentInChildren<Renderer>().sharedMaterials;
        sharedMaterials[5] = approved;
        this.GetComponentInChildren<Renderer>().sharedMaterials = sharedMaterials;
		timeShowingApprovedOrDenied = 0.0f;
        // The sound plays only when the panel changes to approved, and never for level-0 panels.
        if(accessLevel > 0 && showingMaterial != 4)
        {
			JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("Access_Granted"), transform.position);
        }
		showingMaterial = 4;
	}

	public void Denied()
	{
        var sharedMaterials = this.GetComponentInChildren<Renderer>().sharedMaterials;
        sharedMaterials[5] = denied;
        this.GetComponentInChildren<Renderer>().sharedMaterials = sharedMaterials;
		timeShowingApprovedOrDenied = 0.0f;
        if(accessLevel > 0 && showingMaterial != 5)
        {
			JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("Access_Denied"), transform.position);
        }
        showingMaterial = 5;
	}
}
