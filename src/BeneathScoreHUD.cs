/*
 * Shows the run's gold, energy and shard counts, and briefly reveals a shard counter when a shard
 * is gained. Static UpdateText refreshes the texts through the instance when one exists.
 * ShardGained starts a five-second countdown that Update uses to keep the counter visible before
 * fading it out.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BeneathScoreHUD : MonoBehaviour
{
  public static BeneathScoreHUD instance;

  public GameObject[] uiObjects;
  public Text goldText;
  public Text energyText;
  public Text shardsText;

  public BeneathAreaUI areaUI;
  public CanvasGroup shardCanvasGroup;

  private float showShardCounter;
  private float shardCounterAlpha;

  private void Awake()
  {
    instance = this;

    shardCounterAlpha = 0;
    shardCanvasGroup.alpha = 0;
  }
  private void OnDestroy()
  {
    int length = uiObjects.Length;
    for (int i = 0; i < length; ++i)
      uiObjects[i] = null;
    uiObjects = null;

    instance = null;
  }

  // Use this for initialization
  void Start()
  {
    // In the endless arena only the second UI object stays active. Elsewhere all of them follow
    // whether this is a Beneath run.
    if (GameManager.IsEndlessArena)
    {
      uiObjects[0].SetActive(false);
      uiObjects[1].SetActive(true);
      uiObjects[2].SetActive(false);
    }
    else
      ObjectUtils.SetGameobjectsActive(uiObjects, GameManager.IsBeneath);

    goldText.text = Beneath.Gold.ToString();
    energyText.text = Beneath.Energy.ToString();
    shardsText.text = Beneath.Shards.ToString();
  }

  public static void UpdateText()
  {
    if (instance)
    {
      instance.goldText.text = Beneath.Gold.ToString();
      instance.energyText.text = Beneath.Energy.ToString();
      instance.shardsText.text = Beneath.Shards.ToString();
    }
  }

  public static void ShardGained()
  {
    instance.showShardCounter = 5;
    instance.areaUI.shardAcquiredInfo.gameObject.SetActive(true);
    // The first two UIAnimation components on the shard info are restarted, so it needs at least
    // two.
    UIAnimation[] anims = instance.areaUI.shardAcquiredInfo.GetComponents<UIAnimation>();

    anims[0].ResetAndRun();
    anims[1].ResetAndRun();
  }

  private void Update()
  {
    // Pausing pins the countdown at 1, so the counter stays up while paused. Once neither
    // condition holds, alpha drops by Time.deltaTime each frame, which takes about one second from
    // full to hidden.
    if ((GameManager.Paused || showShardCounter > 0) && shardCounterAlpha < 1)
    {
      if (GameManager.Paused)
        showShardCounter = 1;
      else
        showShardCounter -= Time.deltaTime;

      shardCounterAlpha = 1;
      shardCanvasGroup.alpha = shardCounterAlpha;
    }
    else if (shardCounterAlpha > 0)
    {
      shardCounterAlpha -= Time.deltaTime;
      shardCounterAlpha = Mathf.Clamp01(shardCounterAlpha);
      shardCanvasGroup.alpha = shardCounterAlpha;
    }
  }
}
