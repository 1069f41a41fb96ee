using UnityEngine;

public class TestOcclusionSphereThingOb : MonoBehaviour
{
	public float timeBetweenPlays = 3f;
	private float timeUntilPlay = 5f;

	// Start is called before the first frame update
	void Start()
    {
        // A random first delay of 0–5 s staggers instances so they don't all play on the same
        // frame.
        timeUntilPlay = Random.Range(0f, 5f);
    }

    // Update is called once per frame
    void Update()
    {
        timeUntilPlay -= Time.deltaTime;

        if (timeUntilPlay <= 0f)
        {
			// Resetting before playing keeps the timer running at one play per timeBetweenPlays.
			timeUntilPlay = timeBetweenPlays;
			JALVIRIOSoundSource owner = GetComponent<JALVIRIOSoundSource>();
			if (owner)
			{
				owner.Play();
				owner.LoadLPFParameter();
				owner.UpdateVolume(false);
			}
			else
			{
				JALVIRIOSoundSource sss = GetComponent<JALVIRIOSoundSource>();
				if (sss)
					sss.Play();
			}
        }
    }
}
