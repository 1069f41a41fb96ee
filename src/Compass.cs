/*
 * Draws a horizontal compass strip for Beneath runs. It shows fixed cardinal labels and tick
 * marks, plus markers for the exit, shop, shard lords, other players, challenge rooms, the pursuer
 * and an apostate. Each mark is an AngleElement holding either a fixed bearing or a world
 * position. Start builds the labels and ticks, and SetupIconElements must run before the first
 * LateUpdate to create the markers. LateUpdate then updates which markers are hidden and where
 * they point, and PlaceAngleElements maps each bearing relative to the camera's heading onto the
 * strip's x range.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Compass : MonoBehaviour {
  public Vector3 levelExit;
  public Vector3 levelShop;
  [System.NonSerialized]
  public Vector3[] challenges = new Vector3[4];
  [System.NonSerialized]
  public ChallengeRoom[] challengeRooms = new ChallengeRoom[4];
  [System.NonSerialized]
  public Enemy[] shardLords = new Enemy[4];
  public NetPlayerModel[] friends = new NetPlayerModel[4];
  public int numChallenges;

  /// <summary>
  /// Counters for how many of the four shard-lord and friend slots are filled; additions past four
  /// are ignored.
  /// </summary>
  private int numShardLordsAdded;
  private int numFriendsAdded;

  public Transform pursuerTransform;

  public Vector3 apostatePosition;
  public bool hasApostate;
  public CaptiveRoom captiveRoom;

  public Transform playerCamera;
  public Camera fpCamera;
  public Image shopImage;
  
  public RectTransform northText;
  public RectTransform southText;
  public RectTransform eastText;
  public RectTransform westText;
  public RectTransform linequarter;
  public RectTransform lineeighth;
  public RectTransform linesixteenth;

  public RectTransform shop;
  public RectTransform shardLord;
  public RectTransform friend;
  public RectTransform challengeRoom;

  public RectTransform pursuer;
  public RectTransform apostate;

  public RectTransform exit;

  public float minPosition = -350;
  public float maxPosition = 350;

  private bool doShopNeedle = true;
  private bool doSpecialNeedles = true;

  /// <summary>
  /// A compass mark. When useAngle is set it holds a fixed bearing in degrees; otherwise its
  /// bearing is worked out from position each frame. originalYPosition is the base height that
  /// offsets are added to, so offsets never build up, and hide keeps the mark inactive.
  /// </summary>
  public class AngleElement
  {
    public RectTransform transform;
    public bool useAngle;
    public float angle;
    public Vector3 position;
    public bool doHeightSizing;
    public bool dontFlip;
    public float originalYPosition;
    public bool hide;

    public AngleElement(RectTransform transform, float angle)
    {
      this.transform = transform;
      this.useAngle = true;
      this.angle = angle;
      this.position = new Vector3();
      this.doHeightSizing = false;
      this.dontFlip = true;
      this.originalYPosition = transform.localPosition.y;
    }
    /// <summary>
    /// Position-based marks get height sizing and may be flipped when the target is well below the
    /// camera.
    /// </summary>
    public AngleElement(RectTransform transform, Vector3 position)
    {
      this.transform = transform;
      this.useAngle = false;
      this.angle = 0;
      this.position = position;
      this.doHeightSizing = true;
      this.dontFlip = false;
      this.originalYPosition = transform.localPosition.y;
    }
  };

  private List<AngleElement> angleElements = new List<AngleElement>();
  private AngleElement[] shardLordAngleElements = new AngleElement[4];
  private AngleElement[] friendAngleElements = new AngleElement[4];
  private AngleElement[] challengeAngleElements = new AngleElement[4];
  private AngleElement shopAngleElement;
  private AngleElement exitAngleElement;
  private AngleElement pursuerAngleElement;
  private AngleElement apostateAngleElement;

  /// <summary>
  /// Flipped marks are turned 180 degrees about z. Marks well above or below the camera use the 0.7
  /// scale.
  /// </summary>
  private static Quaternion NormalRotation = Quaternion.identity;
  private static Quaternion FlippedRotation = Quaternion.Euler(0, 0, 180);
  private static Vector3 NormalScale = Vector3.one;
  private static Vector3 SmallerScale = new Vector3(0.7f, 0.7f, 0.7f);

  private CanvasGroup canvasGroup;
  private bool fadeOut;
  private int compassUnlockLevel;

  public static Compass Instance;
  private void OnDestroy()
  {
    Instance = null;
  }

  void Start ()
  {
    // Outside Beneath runs the compass object is deactivated and Instance is never set.
    if (!GameManager.IsBeneath)
    {
      gameObject.SetActive(false);
      return;
    }

    // The shop image is hidden in areas 3 and 4 and on level 1 of area 5.
    if (Beneath.CurrentArea == 3 || Beneath.CurrentArea == 4 ||
        (Beneath.CurrentArea == 5 && Beneath.CurrentLevel == 1))
      shopImage.enabled = false;

    Instance = this;
    canvasGroup = GetComponent<CanvasGroup>();
    
    angleElements.Add(new AngleElement(northText, 0));
    angleElements.Add(new AngleElement(southText, 180));
    angleElements.Add(new AngleElement(eastText, 90));
    angleElements.Add(new AngleElement(westText, 270));

    // The quarter, eighth and sixteenth ticks are clones of three template lines under the same
    // parent, giving 4, 4 and 8 marks.
    angleElements.Add(new AngleElement(linequarter, 0));
    RectTransform newLine = CopyElement(linequarter);
    angleElements.Add(new AngleElement(newLine, 90));
    newLine = CopyElement(linequarter);
    angleElements.Add(new AngleElement(newLine, 180));
    newLine = CopyElement(linequarter);
    angleElements.Add(new AngleElement(newLine, 270));

    angleElements.Add(new AngleElement(lineeighth, 45));
    newLine = CopyElement(lineeighth);
    angleElements.Add(new AngleElement(newLine, 135));
    newLine = CopyElement(lineeighth);
    angleElements.Add(new AngleElement(newLine, 225));
    newLine = CopyElement(lineeighth);
    angleElements.Add(new AngleElement(newLine, 315));


    angleElements.Add(new AngleElement(linesixteenth, 22.5f));
    newLine = CopyElement(linesixteenth);
    angleElements.Add(new AngleElement(newLine, 67.5f));
    newLine = CopyElement(linesixteenth);
    angleElements.Add(new AngleElement(newLine, 112.5f));
    newLine = CopyElement(linesixteenth);
    angleElements.Add(new AngleElement(newLine, 157.5f));
    newLine = CopyElement(linesixteenth);
    angleElements.Add(new AngleElement(newLine, 202.5f));
    newLine = CopyElement(linesixteenth);
    angleElements.Add(new AngleElement(newLine, 247.5f));
    newLine = CopyElement(linesixteenth);
    angleElements.Add(new AngleElement(newLine, 292.5f));
    newLine = CopyElement(linesixteenth);
    angleElements.Add(new AngleElement(newLine, 337.5f));
  }

  private RectTransform CopyElement(RectTransform element)
  {
    GameObject copy = Instantiate(element.gameObject, element.position, element.rotation, element.parent);
    return copy.GetComponent<RectTransform>();
  }

  /// <summary>
  /// Fills the next of four slots, whose index matches the shard-lord mark that LateUpdate updates.
  /// </summary>
  public void AddShardLord(Enemy shardLord)
  {
    if (numShardLordsAdded == 4)
      return;

    shardLords[numShardLordsAdded] = shardLord;
    ++numShardLordsAdded;
  }
  public void AddFriend(NetPlayerModel friendModel)
  {
    if (numFriendsAdded == 4)
      return;

    friends[numFriendsAdded] = friendModel;
    ++numFriendsAdded;
  }

  public void SetupIconElements()
  {
    // Each connected player who is not the local one and has a model gets a friend slot, up to
    // four.
    if (NetworkManager.IsMultiplayer)
    {
      for (int i = 0; i < NetworkManager.Instance.numPlayers; ++i)
      {
        NetworkManager.NetPlayer player = NetworkManager.Instance.connectedPlayers[i];
        if (player != null && (!player.self && player.netPlayerModel))
          AddFriend(player.netPlayerModel);
      }
    }


    // setup level exit / shop - will always have these two
    shopAngleElement = new AngleElement(exit, levelExit);
    exitAngleElement = new AngleElement(shop, levelShop);
    shopAngleElement.hide = true;
    exitAngleElement.hide = true;
    // Both marks start hidden and are shown when CompassLevelChanged first runs.
    angleElements.Add(shopAngleElement);
    angleElements.Add(exitAngleElement);

    exit.gameObject.SetActive(false);
    shop.gameObject.SetActive(false);

    // Twelve clones are made from three templates. Indices 0 to 3 are shard lords, 4 to 7 are
    // challenge rooms at challenges[0] to challenges[3], and 8 to 11 are friends. Shard-lord and
    // friend marks never flip; they only shrink.
    for (int i = 0; i < 12; ++i)
    {
      if (i < 4)
      {
        RectTransform newShardLord = Instantiate(shardLord, shardLord.parent);
        AngleElement newElement = new AngleElement(newShardLord, new Vector3());
        shardLordAngleElements[i] = newElement;
        angleElements.Add(newElement);
        newElement.hide = true;
        newElement.dontFlip = true;
        newShardLord.gameObject.SetActive(false);
      }
      else if (i < 8)
      {
        RectTransform newChallengeRoom = Instantiate(challengeRoom, challengeRoom.parent);
        AngleElement newElement = new AngleElement(newChallengeRoom, challenges[i-4]);
        challengeAngleElements[i-4] = newElement;
        angleElements.Add(newElement);
        newElement.hide = true;
        newChallengeRoom.gameObject.SetActive(false);
      }
      else
      {
        RectTransform newFriend = Instantiate(friend, friend.parent);
        AngleElement newElement = new AngleElement(newFriend, new Vector3());
        friendAngleElements[i-8] = newElement;
        angleElements.Add(newElement);
        newElement.hide = true;
        newElement.dontFlip = true;
        newFriend.gameObject.SetActive(false);
      }
    }
    shardLord.gameObject.SetActive(false);
    challengeRoom.gameObject.SetActive(false);
    friend.gameObject.SetActive(false);

    // pursuer element
    pursuerAngleElement = new AngleElement(pursuer, pursuerTransform.position);
    // The pursuer mark starts at the pursuer's current position, so pursuerTransform must be set
    // before this call.
    angleElements.Add(pursuerAngleElement);
    pursuerAngleElement.hide = true;
    pursuer.gameObject.SetActive(false);

    // The apostate mark stays hidden unless hasApostate is set. LateUpdate then shows it until the
    // captive room reports the captive saved.
    apostateAngleElement = new AngleElement(apostate, apostatePosition);
    angleElements.Add(apostateAngleElement);
    apostateAngleElement.hide = true;
    apostate.gameObject.SetActive(false);
  }

  public void FadeOut()
  {
    this.fadeOut = true;
  }

  private void LateUpdate()
  {
    if (fadeOut)
    {
      // Alpha drops by one per second. At zero the object is deactivated and nothing is placed
      // that frame.
      canvasGroup.alpha -= Time.deltaTime;
      if (canvasGroup.alpha <= 0)
      {
        gameObject.SetActive(false);
        return;
      }
    }

    // hFOV below is half the horizontal field of view in degrees. A 60-degree vertical view at
    // 16:9 gives atan(tan 30° * 1.778), about 45.8, so marks within about 45.8 degrees either side
    // of the heading are shown.
    if (!fpCamera)
      return;

    // get horizontal field of view (hFOV) to be used to check for angle visibility 
    float hFOV = Mathf.Atan(Mathf.Tan(fpCamera.fieldOfView * Mathf.Deg2Rad * 0.5f) * fpCamera.aspect) * 2 * Mathf.Rad2Deg * 0.5f;

    // cache forward angle
    Vector3 camPosition = playerCamera.position;

    Vector3 forward = playerCamera.forward;
    forward.y = 0;
    // Atan2(x, z) measures the flattened heading in radians from world +z towards +x, the same
    // convention as the fixed bearings, where east is 90.
    float forwardAngle = Mathf.Atan2(forward.x, forward.z);

    // The level is 2 by default and 3 with the Compass1 upgrade. The stored level starts at 0, so
    // the first frame always calls CompassLevelChanged.
    int currentCompassUnlockLevel = 2;
    if (Beneath.IsUpgradeUnlocked(Beneath.ProgressionUpgrades.Compass1))
      currentCompassUnlockLevel = 3;

    if (currentCompassUnlockLevel != compassUnlockLevel)
    {
      compassUnlockLevel = currentCompassUnlockLevel;
      CompassLevelChanged();
    }

    if (hasApostate)
    {
      if (captiveRoom.captiveSaved)
      {
        hasApostate = false;
        apostateAngleElement.hide = true;
      }
      else
        apostateAngleElement.hide = false;
    }

    if (NetworkManager.IsMultiplayer)
    {
      // process friends
      for (int i = 0; i < 4; ++i)
      {
        // Dead or inactive players' marks are hidden; all others follow that player's target
        // position each frame.
        if (friends[i] != null)
        {
          if (friends[i].IsDead() || !friends[i].IsActive())
            friendAngleElements[i].hide = true;
          else
          {
            friendAngleElements[i].hide = false;
            friendAngleElements[i].position = friends[i].GetTargetPosition();
          }
        }
      }
    }

    // process info 3 items
    if (compassUnlockLevel >= 3)
    {
      // process shard lords
      for (int i = 0; i < 4; ++i)
      {
        // Below level 3 these marks keep the hidden state from setup. A dead shard lord's mark is
        // hidden, and a living one tracks its target position.
        if (shardLords[i] != null)
        {
          if (shardLords[i].isDead)
            shardLordAngleElements[i].hide = true;
          else
          {
            shardLordAngleElements[i].hide = false;
            shardLordAngleElements[i].position = shardLords[i].GetTargetPosition();
          }
        }
      }

      // process challenge rooms
      for (int i = 0; i < numChallenges; ++i)
      {
        // Challenge marks are shown by CompassLevelChanged and hidden here once their room has
        // started. Nothing in this class shows them again.
        if (challengeRooms[i].Started)
          challengeAngleElements[i].hide = true;
      }

      if (Beneath.PursuerActive && pursuerTransform)
      {
        pursuerAngleElement.hide = false;
        pursuerAngleElement.position = pursuerTransform.position;
      }
      else
        pursuerAngleElement.hide = true;
    }

    PlaceAngleElements(forwardAngle * Mathf.Rad2Deg, hFOV, camPosition);
  }

  /// <summary>
  /// Unhides marks by level. Since the level here is 2 or 3, both the exit and shop marks always
  /// show. Level 3 also shows the pursuer mark if the pursuer is active, and the first
  /// numChallenges challenge marks.
  /// </summary>
  private void CompassLevelChanged()
  {
    if (compassUnlockLevel >= 1)
    {
      exitAngleElement.hide = false;
    }
    if (compassUnlockLevel >= 2)
    {
      shopAngleElement.hide = false;
    }
    if (compassUnlockLevel >= 3)
    {
      if (Beneath.PursuerActive && pursuerAngleElement.hide)
        pursuerAngleElement.hide = false;

      for (int i = 0; i < numChallenges; ++i)
          challengeAngleElements[i].hide = false;
    }
  }

  /// <summary>
  /// For each mark: hidden marks are deactivated. Otherwise the bearing relative to the heading is
  /// wrapped to -180..180, and if it lies inside ±hFOV it is mapped onto x and given its height
  /// offset, rotation and scale.
  /// </summary>
  private void PlaceAngleElements(float forwardAngle, float hFOV, Vector3 camPosition)
  {
    int count = angleElements.Count;
    for (int i = 0; i < count; ++i)
    {
      AngleElement element = angleElements[i];
      RectTransform ellemetTransform = element.transform;
      if (element.hide)
      {
        ellemetTransform.gameObject.SetActive(false);
        continue;
      }

      float angle;
      float yOffset = 0;
      Quaternion rotation = NormalRotation;
      Vector3 scale = NormalScale;
      // get angle needle should point
      if (element.useAngle)
        angle = element.angle;
      else
      {
        Vector3 dirToTarget = element.position - camPosition;

        // Targets more than 10 units below the camera are shrunk and, unless dontFlip is set,
        // turned over and raised by 20. Targets more than 10 units above are shrunk and raised by
        // 13, and those in between keep normal size.
        if (element.doHeightSizing)
        {
          if (dirToTarget.y < -10)
          {
            if (!element.dontFlip)
            {
              yOffset = 20;
              rotation = FlippedRotation;
            }
            scale = SmallerScale;
          }
          else if (dirToTarget.y > 10)
          {
            yOffset = 13;
            scale = SmallerScale;
          }
        }


        // clear height to get flat angle
        dirToTarget.y = 0;
        dirToTarget.Normalize();

        angle = Mathf.Atan2(dirToTarget.x, dirToTarget.z) * Mathf.Rad2Deg;
      }

      // Wrap example: bearing 350 and heading 10 give 340, and (340 + 540) % 360 - 180 = -20.
      // Bearings are at least -180 and headings at most 180, so the value before % is never
      // negative.
      float rangle = angle - forwardAngle;

      // turn it into a minus 180-180 format
      rangle = (rangle + 180 + 360) % 360 - 180;

      // hide elements out of the compass's fieldOfView
      if (rangle > -hFOV && rangle < hFOV)
      {
        // setup element in proper place
        ellemetTransform.gameObject.SetActive(true);
        Vector3 localPosition = ellemetTransform.localPosition;
        // With the default range of -350 to 350, rangle = -hFOV maps to -350, 0 maps to 0 and
        // +hFOV maps to 350.
        localPosition.x = ((rangle - hFOV) / (hFOV + hFOV)) * (maxPosition - minPosition) - minPosition;

        // The offset is added to the base height recorded at construction, not to the current y.
        localPosition.y = element.originalYPosition + yOffset;

        ellemetTransform.localPosition = localPosition;
        ellemetTransform.localRotation = rotation;
        ellemetTransform.localScale = scale;
      }
      else
        ellemetTransform.gameObject.SetActive(false);
    }
  }
}
