/*
 * Shows at most one of several objects, chosen by weighted chance. Every option starts hidden in
 * Awake. The host draws the roll, applies it and sends the same value, so clients pick the
 * identical option in NetSync.
 */
using TNet;
using UnityEngine;
using Random = UnityEngine.Random;
using Beebyte.Obfuscator;

public class RandomGameObjectOption : MonoBehaviour
{
    [System.Serializable]
    public class Option
    {
        public GameObject gameObject;
        public float chance = 0.1f;
    }

    public Option[] options;
    private TNObject tnObject;

    public void Awake()
    {
        tnObject = GetComponent<TNObject>();
        for (var i = 0; i < options.Length; i++)
        {
            options[i].gameObject.SetActive(false);
        }

        if (NetworkManager.IsSinglePlayerOrHost)
        {
            var r = Random.value;

            if (NetworkManager.IsMultiplayer)
            {
                NetworkManager.Instance.TNObjectSendMessage(true,
                    NetworkManager.SendTarget.Others,false, null, tnObject, PTTRNet.RFC_BeneathHubRandomSync, r);
            }
            
            for (var i = 0; i < options.Length; i++)
            {
                // Subtracts each chance from r until one exceeds the remainder. With chances 0.1
                // and 0.2 and r of 0.25, the first fails, r becomes 0.15, and the second wins. If
                // the chances sum to no more than r, nothing is shown.
                if (options[i].chance > r)
                {
                    options[i].gameObject.SetActive(true);
                    return;
                }
                
                r -= options[i].chance;
            }
        }
    }

    /// <summary>
    /// Client side of the roll; it applies the host's value with the same walk.
    /// </summary>
    [SkipRename]
    [RFC(141)]
    public void NetSync(float r)
    {
        for (var i = 0; i < options.Length; i++)
        {
            if (options[i].chance > r)
            {
                options[i].gameObject.SetActive(true);
                return;
            }
                
            r -= options[i].chance;
        }
        
    }
}
