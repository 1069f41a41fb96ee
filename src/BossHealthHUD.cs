/*
 * Draws a boss health bar in Beneath games. An inner bar is sized to the health fraction. A reveal
 * strip under a mask shows health that was just lost and shrinks away after a delay, and each
 * change in health plays a short vertical squash driven by a curve. A single player or the host
 * reads health from the Enemy or the ISLBossSetup in LateUpdate and sends changes to the other
 * players; clients use netHealth instead. SetBarSize scales every part by a multiplier.
 */
using System;
using UnityEngine;

public class BossHealthHUD : MonoBehaviour
{
	#region Constants
	/// <summary>
	/// Bar width at multiplier 1. background, inner and reveal use the double width, while
	/// innerParent and revealMask use the single width.
	/// </summary>
	private const float DefaultHealthBarWidth = 966f;
	private const float DefaultHealthBarWidthDouble = 966f * 2f;
	private const float innerLeftBuffer = 4f;
	private const float innerRightBuffer = 4f;
	#endregion
	
	#region Public fields
	public RectTransform background;
	public RectTransform innerParent;
	public RectTransform inner;
	public RectTransform revealMask;
	public RectTransform reveal;
	[Header("Bar Hit Scale Animation")]  
	
    [SerializeField] public AnimationCurve hitAnimationCurve;
    #endregion
    
    #region Animation settings and state
    [SerializeField] public float revealCatchupSpeed = 1;
	[SerializeField] public float revealCatchupWaitTime = 0.5f;
	[SerializeField] public float hitAnimationSpeed = 4;  
	[SerializeField] public float scaleModifier = 1;
	
	/// <summary>
	/// Countdown before the reveal strip starts shrinking; catchingUp stays true while it waits and
	/// while it shrinks.
	/// </summary>
	private float timeUntilRevealCatchup;
	private bool catchingUp;
	private Vector2 revealAnchoredPosition;
	private bool sizeChanged;
	private CanvasGroup canvasGroup;
	
	private float timeSinceHit = 1f;
    private Vector3 healthBarScale = new Vector3(1,1,1);
    #endregion
    
    #region Boss references and instance
    public Enemy boss;
	public ISLBossSetup islBoss;
	
	private static BossHealthHUD _Instance;
	public static BossHealthHUD Instance
	{
		get
		{
			if (_Instance == null)
				_Instance = FindObjectOfType<BossHealthHUD>();
			
			return _Instance;
		}
	}
	#endregion
	
	[System.NonSerialized] public float currentBossHealth = 1;
    private float previousHealth = 1;
    private float currentMultiplier = 1;
    
    public float netHealth = 1;
    
	private void OnEnable()
	{
		// Instance is set before the Beneath check. Outside Beneath the object is destroyed, and
		// OnDestroy clears Instance again.
		_Instance = this;
		
		// No need for health bar outside Beneath
    	if (!GameManager.IsBeneath)
    	{
    		GameObject.Destroy(this.gameObject);
    		return;
    	}
    	
        this.canvasGroup = this.GetComponent<CanvasGroup>();
	
        this.SetAlpha(0);
        this.SetBarSize(1);

        this.reveal.SetParent(this.revealMask);
		this.revealMask.sizeDelta = new Vector2(0, this.revealMask.sizeDelta.y);
	}

	private void OnDestroy()
	{
		_Instance = null;
	}

	public void SetAlpha(float alpha)
	{
		this.canvasGroup.alpha = alpha;
	}
	
	public void SetBarSize(float multiplier)
	{
        // Makes the next LateUpdate redraw even when health is unchanged, and clear the reveal
        // strip instead of animating it.
        this.sizeChanged = true;

        if (this.currentMultiplier != multiplier)
        {
            this.currentMultiplier = multiplier;
        }

        this.background.sizeDelta = new Vector2(DefaultHealthBarWidthDouble * multiplier, this.background.sizeDelta.y);
        this.innerParent.sizeDelta = new Vector2(DefaultHealthBarWidth * multiplier, this.innerParent.sizeDelta.y);
        this.inner.sizeDelta = new Vector2(DefaultHealthBarWidthDouble * multiplier, this.inner.sizeDelta.y);
        this.revealMask.sizeDelta = new Vector2(DefaultHealthBarWidth * multiplier, this.revealMask.sizeDelta.y);
        this.reveal.sizeDelta = new Vector2(DefaultHealthBarWidthDouble * multiplier, this.reveal.sizeDelta.y);
        this.revealAnchoredPosition = this.reveal.anchoredPosition;
    }
    
    private void LateUpdate()
    {
    	// Do nothing if there is no boss
    	if (NetworkManager.IsSinglePlayerOrHost && this.boss == null && this.islBoss == null)
    		return;

        this.timeUntilRevealCatchup -= Time.deltaTime;

        if (this.timeSinceHit < 1f)
        {
            this.timeSinceHit += Time.deltaTime * this.hitAnimationSpeed;

            if (this.timeSinceHit > 1)
            {
                this.timeSinceHit = 1;
            }

            this.healthBarScale.y = 1;
            this.innerParent.parent.localScale = this.healthBarScale;
        }

        if (NetworkManager.IsSinglePlayerOrHost)
        {
        	// The fraction is the Enemy's health over its original health, unless an ISLBossSetup
        	// is set, which takes priority. Example: 300 of 1200 gives 0.25.
        	this.currentBossHealth = (this.islBoss == null) ? this.boss.health / this.boss.originalHealth : this.islBoss.GetBossHealth();
		}
        
        else
        {
        	this.currentBossHealth = this.netHealth;
		}

        if (this.previousHealth != this.currentBossHealth || this.sizeChanged)
        {
        	if (NetworkManager.IsMultiplayerAndHost)
        		NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.FloatByteArray(currentBossHealth, PTTRNet.MessageTypeBossHealth), PTTRNet.MessageTypeBossHealth);
        	
            var newDimensions = this.innerParent.sizeDelta;
            // Example: health 0.25 at multiplier 1 gives 0.25 * 966 = 241.5 units.
            newDimensions.x = Mathf.Clamp01(this.currentBossHealth) * DefaultHealthBarWidth * this.currentMultiplier;

            this.innerParent.sizeDelta = newDimensions;

            var xPos = this.previousHealth;

            var previousWidth = this.revealMask.sizeDelta.x;

            // SetParent keeps world position, so taking reveal out of the mask while the mask
            // moves and then putting it back leaves the strip in place on screen.
            this.reveal.SetParent(this.revealMask.parent);

            this.revealMask.anchoredPosition = new Vector2(newDimensions.x, 0);

            this.reveal.SetParent(this.revealMask);

            // The mask grows by the width just lost, added to any strip still showing. Example:
            // health going from 1 to 0.75 at multiplier 1 with an empty mask gives 0.25 * 966 =
            // 241.5 units.
            this.revealMask.sizeDelta = new Vector2(((xPos - this.currentBossHealth) * DefaultHealthBarWidth * this.currentMultiplier) + previousWidth, this.revealMask.sizeDelta.y);

            // After a resize the strip is cleared. Otherwise a new hit starts the wait only when
            // no catch-up is running, so hits during a catch-up just widen the strip.
            if (this.sizeChanged)
            {
                var sizeDelta = this.revealMask.sizeDelta;
                sizeDelta.x = 0;
                this.revealMask.sizeDelta = sizeDelta;

                this.timeUntilRevealCatchup = -1;
                this.catchingUp = false;
            }
            else if (this.catchingUp == false && this.timeUntilRevealCatchup < 0)
            {
                this.catchingUp = true;
                this.timeUntilRevealCatchup = this.revealCatchupWaitTime;
            }

            this.previousHealth = this.currentBossHealth;
            this.timeSinceHit = 0;
            
            this.sizeChanged = false;
        }
        
        if (this.timeSinceHit < 1f)
        {
            // A curve value of 1 leaves the bar at normal height, and scaleModifier multiplies the
            // offset from 1. Example: a curve value of 0.8 with modifier 2 gives scale 0.6.
            this.healthBarScale.y = ((this.hitAnimationCurve.Evaluate(this.timeSinceHit) - 1) * this.scaleModifier) + 1;
            this.innerParent.parent.localScale = this.healthBarScale;
        }
        
        if (this.catchingUp && this.timeUntilRevealCatchup < 0)
        {
            var sizeDelta = this.revealMask.sizeDelta;
            // Shrinks the strip by revealCatchupSpeed units per second and ends the catch-up when
            // it reaches zero.
            sizeDelta.x = Mathf.Max(sizeDelta.x - Time.deltaTime * this.revealCatchupSpeed, 0);
            this.catchingUp = sizeDelta.x > 0;
            this.revealMask.sizeDelta = sizeDelta;
        }
    }
}
