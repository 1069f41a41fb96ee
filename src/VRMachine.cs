/*
 * Randomly decides whether a VR machine is in use. The host or single player rolls once in Start
 * and tells the other players, who apply the same result in NetSync. When in use, the character
 * prefab is spawned under characterPosition and findAtlases is set on the child
 * DisplayAnimatedImage. In either case that image is then enabled.
 */
using TNet;
using UnityEngine;
using Beebyte.Obfuscator;

public class VRMachine : MonoBehaviour
{
	public Transform characterPosition;
	public GameObject characterPrefab;
	[System.NonSerialized] public bool beingUsed = false;
	public float usedChance = 0.5f;
	[System.NonSerialized] public DisplayAnimatedImage animatedImage;
	
	private TNObject tnObject;

	private void Awake()
	{
		tnObject = GetComponent<TNObject>();
	}

	private void Start()
	{
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			// The machine is in use when the roll exceeds usedChance, so 0.5 gives even odds and a
			// higher value makes use rarer.
			if (usedChance < Random.value)
			{
				if (NetworkManager.IsMultiplayer)
				{
					NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others,false, null, tnObject, PTTRNet.RFC_BeneathHubRandomSync, true);
				}
				beingUsed = true;
				Instantiate(characterPrefab, characterPosition.position, characterPosition.rotation, characterPosition);
				animatedImage = GetComponentInChildren<DisplayAnimatedImage>();
				animatedImage.findAtlases = true;
			}
			else
			{
				if (NetworkManager.IsMultiplayer)
				{
					NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_BeneathHubRandomSync, false);
				}
				beingUsed = false;
				animatedImage = GetComponentInChildren<DisplayAnimatedImage>();
				animatedImage.findAtlases = false;
			}

			animatedImage.enabled = true;		
		}
	}

	[SkipRename]
	[RFC(141)]
	public void NetSync(bool used)
	{
		if (used)
		{
			beingUsed = true;
			Instantiate(characterPrefab, characterPosition.position, characterPosition.rotation, characterPosition);
			animatedImage = GetComponentInChildren<DisplayAnimatedImage>();
			animatedImage.findAtlases = true;
		}
		else
		{
			beingUsed = false;
			animatedImage = GetComponentInChildren<DisplayAnimatedImage>();
			animatedImage.findAtlases = false;
		}
		animatedImage.enabled = true;		
	}
}
