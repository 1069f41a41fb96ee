/*
 * Fires linked logic once enough listed enemies are dead. On the host, after play starts, Update
 * checks the first enemyCount enemies and sets sufficientEnemiesKilled. If isOn is set, ApplyState
 * then sets every linked logic to setsLogicsToOn and, in multiplayer, sends PlayerTriggeredLogic
 * so that clients do the same. ApplyState does nothing until the kill condition is met.
 */
using TNet;
using UnityEngine;

public class LogicEnemyTracker : LogicTrigger
{
    public Renderer[] renderers;

    private TNObject tnObject;

    public bool setsLogicsToOn = true;

    /// <summary>
    /// True needs every enemy dead, false needs only one; it is read from int 1 of the extra info.
    /// </summary>
    private bool allMustDie = true;

    public LogicTrigger[] logics;

    [System.NonSerialized]
    public bool hasEnemiesSet;

    public Enemy[] enemies;

    [System.NonSerialized]
    public int enemyCount;

    private bool sufficientEnemiesKilled;

    private void Awake()
    {
        tnObject = GetComponent<TNObject>();
    }

    private void OnEnable()
    {
        tnObject = GetComponent<TNObject>();
        if (NetworkManager.IsSinglePlayerOrHost && GameManager.IsUGC && LevelEditorPlay.Instance && LevelEditorPlay.LastCreatedItemID >= 0)
        {
            UGCExtraObjectInfo extraObjectInfoForProp = LevelEditorPlay.Instance.ugcLevel.GetExtraObjectInfoForProp((ushort)LevelEditorPlay.LastCreatedItemID, -1, LevelEditorPlay.LastCreatedItemIndex, false, true);
            if (extraObjectInfoForProp != null && extraObjectInfoForProp.intValues != null && extraObjectInfoForProp.intValues.Length > 1)
            {
                isOn = extraObjectInfoForProp.intValues[0].boolValue;
                allMustDie = extraObjectInfoForProp.intValues[1].boolValue;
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
        // Once the condition is met the check stops, so it fires at most once per object.
        if (!NetworkManager.IsSinglePlayerOrHost || !hasEnemiesSet || sufficientEnemiesKilled || !LevelEditorPlay.StartedPlaying)
        {
            return;
        }
        int numAlive = 0;
        for (int i = 0; i < enemyCount; i++)
        {
            Enemy enemy = enemies[i];
            if (enemy != null && !enemy.IsDead())
            {
                numAlive++;
                // With allMustDie, one living enemy is enough to fail, so counting stops at the
                // first.
                if (allMustDie)
                {
                    break;
                }
            }
        }
        // Null entries count as dead. Example: 3 enemies with allMustDie false and 2 alive gives 2
        // < 3, so it fires; with allMustDie true it waits until none are alive.
        if (numAlive == 0 || (!allMustDie && numAlive < enemyCount))
        {
            sufficientEnemiesKilled = true;
            if (isOn)
            {
                ApplyState();
            }
        }
    }

    [RFC(48)]
    private void PlayerTriggeredLogic(ulong playerID, bool turnOn, bool fromHost)
    {
        sufficientEnemiesKilled = true;
        Set(true);
    }

    public override void ApplyState()
    {
        if (!sufficientEnemiesKilled)
        {
            return;
        }
        if (NetworkManager.IsMultiplayerAndHost)
        {
            NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_PlayerTriggeredLogic, NetworkManager.PlayerID, true, true);
        }
        if (logics == null)
        {
            return;
        }
        for (int i = 0; i < logics.Length; i++)
        {
            if (logics[i])
            {
                logics[i].Set(setsLogicsToOn);
            }
        }
    }
}
