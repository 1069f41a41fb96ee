/*
 * Shows a shard lord's title and name with an intro sound and four UI animations, one lord at a
 * time. ShowShardLordName starts a display at once when idle and queues the name otherwise. Update
 * ends each display once more than 8 seconds have passed, hides both texts and starts the next
 * queued name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BeneathShardLordUI : MonoBehaviour 
{
  public Text titleText;
  public Text nameText;

  public Queue<string> queuedLords = new Queue<string>(5);

  private UIAnimation[] anims;
  private Vector3 titleLocalPosition;
  private Vector3 nameLocalPosition;

  private bool running;
  private float timeRunning;

  private static BeneathShardLordUI Instance;

  private const string SoundShardLordIntro = "ShardLordIntro";
  void Awake () 
  {
    Instance = this;

    // anims holds the first two UIAnimation components of the title and then of the name, so each
    // text needs at least two.
    anims = new UIAnimation[4];

    UIAnimation[] localAnims = titleText.GetComponents<UIAnimation>();
    anims[0] = localAnims[0];
    anims[1] = localAnims[1];

    localAnims = nameText.GetComponents<UIAnimation>();
    anims[2] = localAnims[0];
    anims[3] = localAnims[1];

    titleLocalPosition = titleText.rectTransform.localPosition;
    nameLocalPosition = nameText.rectTransform.localPosition;
  }
  private void OnDestroy()
  {
    Instance = null;
  }
  
  public static void ShowShardLordName(string name)
  {
    if (Instance.running)
      Instance.queuedLords.Enqueue(name);
    else
      Instance.SetAndRun(name);
  }
  public void SetAndRun(string name)
  {
    running = true;
    timeRunning = 0;

    // Both texts go back to the positions captured in Awake before the animations restart.
    titleText.rectTransform.localPosition = titleLocalPosition;
    nameText.rectTransform.localPosition = nameLocalPosition;

    JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundShardLordIntro), CameraManager.GetCameraPosition());

    Instance.nameText.text = name;
    Instance.titleText.gameObject.SetActive(true);
    Instance.nameText.gameObject.SetActive(true);

    Instance.anims[0].ResetAndRun();
    Instance.anims[1].ResetAndRun();
    Instance.anims[2].ResetAndRun();
    Instance.anims[3].ResetAndRun();
  }

  private void Update()
  {
    if (running)
    {
      timeRunning += Time.deltaTime;
      // Queued names play in arrival order, one per display of just over 8 seconds.
      if (timeRunning > 8)
      {
        running = false;
        Instance.titleText.gameObject.SetActive(false);
        Instance.nameText.gameObject.SetActive(false);

        // play queued next lord
        if (queuedLords.Count > 0)
          SetAndRun(queuedLords.Dequeue());
      }
    }
  }
}
