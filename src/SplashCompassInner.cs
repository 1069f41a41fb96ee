using UnityEngine;
using UnityEngine.UI;

public class SplashCompassInner : MonoBehaviour
{
	private float tRec = 1f;

	private float t;
	private Vector3 r;
	private Vector3 rO;

	#if !PTTR_PAID_ONLY
	private void Update()
	{
		t -= Time.deltaTime;
		if(t <= 0f)
		{
			t = Random.Range(0.1f, 0.3f);
			tRec = 1f / t;

			rO.z = r.z;
			r.z = Random.Range(-10f, 10f);
		}

		transform.localRotation = Quaternion.Euler(Vector3.Slerp(r, rO, t * tRec));
	}
	#endif
}
