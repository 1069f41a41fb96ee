/*
 * Makes a chunk stick to static world geometry after a hard enough hit. On a near-vertical surface
 * it slides down slowly for a random 2–5 s, leaving blood decals as it goes. On a surface whose
 * contact normal points almost straight down, it holds still for 5–10 s and spawns a blood drip.
 * Setup must be called first to supply the Rigidbody and VoxelElement. When the timer runs out, or
 * on any later collision, the component removes itself, and OnDestroy calls
 * ReTriggerBodypartSoundTrigger and clears the element's hasChunkStick flag.
 */
using UnityEngine;

public class ChunkStick : MonoBehaviour
{
    private bool hasHit;
	/// <summary>
	/// t counts seconds since the chunk stuck; tF is the random lifetime that ends it.
	/// </summary>
	private float t = 0.0f;
	private float tF = 0.0f;
	private Vector3 normal;
	private Collider otherCollider;

    private Rigidbody rigidBody;
    private VoxelElement voxelElement;

    public void Setup (Rigidbody rigidBody, VoxelElement voxelElement)
    {
        this.rigidBody = rigidBody;
        this.voxelElement = voxelElement;
    }

    private void OnDestroy() 
    {
        if (voxelElement)
        {
            voxelElement.ReTriggerBodypartSoundTrigger();
            voxelElement.hasChunkStick = false;
        }
    }

    public void OnCollisionEnter(Collision collision)
	{
		if(hasHit)
        {   // stop a chunk sliding down the wall if it went from the ground to a wall
            Destroy(this);
            return;
        }
        if(collision.gameObject.layer == LayerManager.StaticDefaultLayer)
		{
			// The relative speed must exceed 0.5 units per second (0.25 squared). A slower touch
			// leaves hasHit false, so a later hit can still stick the chunk.
			if(collision.relativeVelocity.sqrMagnitude > 0.25f)
			{
				normal = collision.GetContact(0).normal;
				// A normal with y between -0.4 and 0.4 is mostly horizontal, so the surface is
				// near vertical. For example, (1,0,0) counts as a wall, while (0,1,0), a floor,
				// matches neither branch.
				if (normal.y > -0.4f && normal.y < 0.4f)	// On Wall
				{
					// slide down for a random amount of time
					tF = Random.Range(2.0f, 5.0f);

                    slideSpeed = Random.Range(0.01f, 0.05f);
					t = 0.0f;
					hasHit = true;
					otherCollider = collision.GetContact(0).otherCollider;
                    BloodDecalsManager.CreateDecal(collision.GetContact(0).point, normal, otherCollider, BloodDecalsManager.BloodColour(EntityManager.BloodType.Normal, true));
				}
				else if (normal.y < -0.95f)	// on head
				{
					// Reached when the normal's y is below -0.95. A slideSpeed of zero makes
					// FixedUpdate hold the chunk in place instead of sliding it.
					tF = Random.Range(5.0f, 10.0f);
                    slideSpeed = 0.0f;
					t = 0.0f;
					hasHit = true;
					EntityManager.CreateChunkBloodDrip(rigidBody.worldCenterOfMass - new Vector3(0, -0.1f, 0), new Quaternion(tF, 0.0f, 0.0f, 0.0f), true);
                    BloodDecalsManager.CreateDecal(collision.GetContact(0).point, normal, collision.GetContact(0).otherCollider, BloodDecalsManager.BloodColour(EntityManager.BloodType.Normal, true));
				}
			}
		}
	}
	
	void FixedUpdate()
	{
		if(hasHit)
		{
			t += Time.deltaTime;
			if(t >= tF)
			{
				Destroy(this);
                return;
			}
		    if(slideSpeed != 0.0f)
            {
                bloodDecalTime -= Time.deltaTime;                
                // Adding -gravity.y times the step cancels the gravity the physics step will
                // apply. For example, with gravity -9.81, a 0.02 s step and slideSpeed 0.03, y is
                // set to about 0.166, and gravity then brings the net motion to about -0.03, a
                // slow constant slide.
                rigidBody.velocity = new Vector3(0.0f, -slideSpeed + -Physics.gravity.y * Time.deltaTime, 0.0f);
                if (bloodDecalTime <= 0.0f)
                {   // drop some decals down
                    BloodDecalsManager.CreateDecal(rigidBody.worldCenterOfMass, normal, otherCollider, BloodDecalsManager.BloodColour(EntityManager.BloodType.Normal, true));
                    bloodDecalTime = 0.2f;
                }
            }
            else     // cancel out gravity until it despawns (lives on the wall, but does not fall)
                rigidBody.velocity = new Vector3(0.0f, -Physics.gravity.y * Time.deltaTime, 0.0f);
			// Zeroing spin every step keeps the chunk from rotating off the surface while it is
			// stuck.
			rigidBody.angularVelocity = Vector3.zero;
		}
	}

    /// <summary>
    /// Only a starting value, because every hit that sets hasHit also overwrites it.
    /// </summary>
    float slideSpeed = 0.1f;    // speed of sliding down walls
    float bloodDecalTime = 0.2f;
}
