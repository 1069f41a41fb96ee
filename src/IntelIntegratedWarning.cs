/*
 * Shows a clickable warning only on GPUs whose vendor string starts with "intel" in any letter
 * case, deactivating itself otherwise; clicking opens a help page through GameManager.OpenURL.
 */
using UnityEngine;
using UnityEngine.UI;

public class IntelIntegratedWarning : MonoBehaviour
{
    private const string URL = "http://studio.example/tutorials/highperformancegpu.html";

    private void OnEnable()
    {
        if (SystemInfo.graphicsDeviceVendor.ToLower().StartsWith("intel") == false)
        {
            base.gameObject.SetActive(false);
            return;
        }

        base.GetComponentInChildren<Text>().enabled = true;
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void WarningClicked()
    {
        GameManager.OpenURL(URL);
    }
}
