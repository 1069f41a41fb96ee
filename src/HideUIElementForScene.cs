using System;
using UnityEngine;

// Token: 0x0200032F RID: 815
public class HideUIElementForScene : MonoBehaviour
{
	// Token: 0x060012D0 RID: 4816 RVA: 0x000A5234 File Offset: 0x000A3434
	private void Start()
	{
		// With no hide option set the component removes itself and leaves the object shown.
		if (!this.hideInBeneathHub && !this.hideInEditor)
		{
			UnityEngine.Object.Destroy(this);
			return;
		}
		if (this.hideInBeneathHub && !GameManager.IsBeneathHub)
		{
			UnityEngine.Object.Destroy(this);
			return;
		}
		if (this.hideInEditor && !Application.isEditor)
		{
			UnityEngine.Object.Destroy(this);
			return;
		}
		// Reached only when every set option matches the current scene or editor state.
		base.gameObject.SetActive(false);
	}

	// Token: 0x04001EC2 RID: 7874
	public bool hideInBeneathHub;

	// Token: 0x04001EC3 RID: 7875
	public bool hideInEditor;
}
