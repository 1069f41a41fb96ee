/*
 * Survives scene loads and becomes the static MyPacketHandler when its TNObject belongs to the
 * local player. Test sends a random point in the unit sphere to others as RFC 213, which TestP
 * logs together with the frame number.
 */
using Beebyte.Obfuscator;
using TNet;
using UnityEngine;
using Object = UnityEngine.Object;

public class TNetPacketHandler : MonoBehaviour
{
	TNObject tnObject;

	public static TNetPacketHandler MyPacketHandler;

	// Use this for initialization
	void Start()
	{
		tnObject = GetComponent<TNObject>();
		Object.DontDestroyOnLoad(gameObject);

		if(tnObject.isMine)
		{
			MyPacketHandler = this;
		}
	}

	public void Test()
	{
		Debug.Log(tnObject.uid);
		tnObject.SendQuickly(213, Target.Others, Random.insideUnitSphere);
	}

	[RFC(213)]
	[Skip]
	void TestP(Vector3 fart)
	{
		Debug.Log(Time.frameCount + " : " + fart);
	}
}
