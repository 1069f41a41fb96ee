/*
 * Fires linked logic on a timer: first after firstRunOffset seconds, then every frequency seconds,
 * until timesToRun runs are done. Only the host counts time. Each host Trigger sends the same call
 * to the others and toggles or sets every linked logic; on its first run it also starts combat for
 * the listed enemies. When the count is reached, the component destroys itself.
 */
using TNet;
using UnityEngine;

public class LogicTimer : MonoBehaviour
{
    private float frequency = 10000000f;

    private float firstRunOffset;

    public bool toggleLogic = true;

    public bool setsLogicsToOn = true;

    /// <summary>
    /// Defaults to 0, so without extra info the host's first Update destroys the component before
    /// it ever fires.
    /// </summary>
    private int timesToRun;

    public Renderer[] renderers;

    private int timesRan;

    private float timeSinceRun;

    public LogicTrigger[] logics;

    public Enemy[] enemies;

    private TNObject tnObject;

    private void OnEnable()
    {
        tnObject = GetComponent<TNObject>();
        if (NetworkManager.IsSinglePlayerOrHost && GameManager.IsUGC && LevelEditorPlay.Instance && LevelEditorPlay.LastCreatedItemID >= 0)
        {
            UGCExtraObjectInfo extraObjectInfoForProp = LevelEditorPlay.Instance.ugcLevel.GetExtraObjectInfoForProp((ushort)LevelEditorPlay.LastCreatedItemID, -1, LevelEditorPlay.LastCreatedItemIndex, false, true);
            if (extraObjectInfoForProp != null)
            {
                if (extraObjectInfoForProp.floatValues != null && extraObjectInfoForProp.floatValues.Length > 1)
                {
                    // The interval is kept at 0.1 s or more.
                    frequency = Mathf.Max(0.1f, extraObjectInfoForProp.floatValues[0].value);
                    firstRunOffset = extraObjectInfoForProp.floatValues[1].value;
                }
                if (extraObjectInfoForProp.intValues != null && extraObjectInfoForProp.intValues.Length > 0)
                {
                    timesToRun = extraObjectInfoForProp.intValues[0].value;
                }
            }
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].enabled = false;
            }
        }
        else if (GameManager.IsUGC && LevelEditorPlay.Instance)
        {
            for (int j = 0; j < renderers.Length; j++)
            {
                renderers[j].enabled = false;
            }
        }
    }

    private void Update()
    {
        if (NetworkManager.IsSinglePlayerOrHost)
        {
            // Example: offset 2, frequency 5 and three runs fire at 2, 7 and 12 seconds, and the
            // next Update then destroys the component.
            if (timesRan < timesToRun)
            {
                timeSinceRun += Time.deltaTime;
                if (timesRan == 0)
                {
                    if (timeSinceRun > firstRunOffset)
                    {
                        // The time past the offset is carried over, so later runs stay on the
                        // frequency grid.
                        timeSinceRun -= firstRunOffset;
                        Trigger(0);
                    }
                }
                else
                {
                    // A loop, so a long frame fires every interval it passed.
                    while (timeSinceRun > frequency)
                    {
                        timeSinceRun -= frequency;
                        Trigger(0);
                    }
                }
            }
            else
            {
                Object.Destroy(this);
            }
        }
    }

    [RFC(48)]
    public void Trigger(byte fromHost)
    {
        // Does nothing once disabled, including calls that arrive over the network.
        if (!base.enabled)
        {
            return;
        }
        // The host counts the run and informs the others; a client only applies the logic, leaving
        // counting and enemies to the host.
        if (NetworkManager.IsSinglePlayerOrHost)
        {
            if (NetworkManager.IsMultiplayer)
            {
                NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_PlayerTriggeredLogic, (byte)1);
            }
            timesRan++;
            if (logics != null)
            {
                for (int i = 0; i < logics.Length; i++)
                {
                    if (logics[i])
                    {
                        if (toggleLogic)
                        {
                            logics[i].Toggle();
                        }
                        else
                        {
                            logics[i].Set(setsLogicsToOn);
                        }
                    }
                }
            }
            if (enemies == null)
            {
                return;
            }
            int enemyCount = enemies.Length;
            if (enemyCount > 0)
            {
                EntityManager.StartCombat();
                for (int j = 0; j < enemyCount; j++)
                {
                    if (enemies[j] != null)
                    {
                        enemies[j].StartCombat(0.3f, true, 15f);
                    }
                }
            }
            // Clearing the array makes combat start on the first run only.
            enemies = null;
        }
        else if (logics != null)
        {
            for (int k = 0; k < logics.Length; k++)
            {
                if (logics[k])
                {
                    if (toggleLogic)
                    {
                        logics[k].Toggle();
                    }
                    else
                    {
                        logics[k].Set(setsLogicsToOn);
                    }
                }
            }
        }
    }
}
