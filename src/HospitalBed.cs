using System;
using Beebyte.Obfuscator;
using TNet;
using UnityEngine;

// Token: 0x0200033E RID: 830
public class HospitalBed : MonoBehaviour
{
	// Token: 0x0600142F RID: 5167 RVA: 0x000AF413 File Offset: 0x000AD613
	private void Awake()
	{
		if (GameManager.IsUGC || LevelEditor.Instance)
		{
			UnityEngine.Object.Destroy(this);
			return;
		}
		this.tnObject = base.GetComponent<TNObject>();
	}

	// Token: 0x06001430 RID: 5168 RVA: 0x000AF438 File Offset: 0x000AD638
	private void Start()
	{
		// The bed stays empty with chance usedChance; 0.5 gives half the beds a patient. Only the
		// single player or host rolls, so all players see the same result.
		if (NetworkManager.IsSinglePlayerOrHost && this.usedChance < UnityEngine.Random.value && !GameManager.IsUGC && !LevelEditor.Instance)
		{
			int prefabIndex = UnityEngine.Random.Range(0, this.characterPrefab.Length);
			if (NetworkManager.IsMultiplayer)
			{
				// The index is sent as a byte, so more than 256 prefabs would wrap; clients spawn
				// through NetSync with that index.
				NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, this.tnObject, PTTRNet.RFC_BeneathHubRandomSync, new object[]
				{
					(byte)prefabIndex
				});
			}
			UnityEngine.Object.Instantiate<GameObject>(this.characterPrefab[prefabIndex], this.characterPosition.position, this.characterPosition.rotation, this.characterPosition);
		}
	}

	// Token: 0x06001431 RID: 5169 RVA: 0x000AF4D4 File Offset: 0x000AD6D4
	[RFC(141)]
	[SkipRename]
	public void NetSync(byte randV)
	{
		// Runs on clients from RFC 141; the index is used as received.
		UnityEngine.Object.Instantiate<GameObject>(this.characterPrefab[randV], this.characterPosition.position, this.characterPosition.rotation, this.characterPosition);
	}

	// Token: 0x04001FB6 RID: 8118
	public Transform characterPosition;

	// Token: 0x04001FB7 RID: 8119
	public GameObject[] characterPrefab;

	// Token: 0x04001FB8 RID: 8120
	public float usedChance = 0.5f;

	// Token: 0x04001FB9 RID: 8121
	private TNObject tnObject;
}
