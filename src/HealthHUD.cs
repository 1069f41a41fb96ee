/*
 * Draws the player health bar, 600 units wide at full health. Behind it sits a reveal bar that
 * grows by each loss and, after a short wait, shrinks back at a set rate. Each health change also
 * plays a vertical squash shaped by an animation curve.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class HealthHUD : MonoBehaviour
{
    public Image healthBar;
    public Image healthBarReveal;

    public float revealCatchupSpeed = 1f;
    public float revealCatchupWaitTime = 0.5f;

    [Header("Bar Hit Scale Animation")]
    public AnimationCurve hitAnimationCurve;
    public float hitAnimationSpeed = 4f;
    public float scaleModifier = 1f;

    private float timeUntilRevealCatchup;
    private bool catchingUp = false;
    private float timeSinceHit = 1f;
    private Vector3 healthBarScale = new Vector3(1f, 1f, 1f);
    private float previousHealth = 1f;

    const float HealthBarWidthMax = 600f;

    private void OnEnable()
    {
        // In the Arena scene the bar sits 60 units lower.
        if(SceneManager.GetActiveScene().name == "Arena")
        {
            Vector2 position = base.GetComponent<RectTransform>().anchoredPosition;
            position.y -= 60f;
            base.GetComponent<RectTransform>().anchoredPosition = position;
        }
    }

    private void LateUpdate()
    {
        float health = CharacterManager.player.health;
        this.timeUntilRevealCatchup -= Time.deltaTime;

        if(this.timeSinceHit < 1f)
        {
            // At the default speed of 4 the hit animation runs from 0 to 1 over 0.25 seconds.
            this.timeSinceHit += Time.deltaTime * this.hitAnimationSpeed;
            if(this.timeSinceHit > 1f)
            {
                this.timeSinceHit = 1f;
            }

            this.healthBarScale.y = 1f;
            this.healthBar.transform.localScale = this.healthBarScale;
        }

        if (this.previousHealth != health)
        {
            // Starts the wait only when the reveal is idle, so further hits during the wait or
            // while it is shrinking do not delay it again.
            if(this.catchingUp == false && this.timeUntilRevealCatchup < 0f)
            {
                this.timeUntilRevealCatchup = this.revealCatchupWaitTime;
            }

            Vector2 size = this.healthBar.rectTransform.sizeDelta;
            size.x = health * HealthBarWidthMax;
            this.healthBar.rectTransform.sizeDelta = size;

            Vector2 sizeReveal = this.healthBarReveal.rectTransform.sizeDelta;
            // Example: health falling from 1 to 0.75 sets the bar to 450 and widens the reveal by
            // 150; a gain in health shrinks the reveal instead.
            sizeReveal.x += (this.previousHealth - health) * HealthBarWidthMax;
            this.healthBarReveal.rectTransform.sizeDelta = sizeReveal;

            this.previousHealth = health;

            this.timeSinceHit = 0;
        }

        if(this.timeSinceHit < 1f)
        {
            // A curve value of 1 leaves the scale at 1; a value of 1.2 gives 1.2 with
            // scaleModifier 1, or 1.1 with 0.5.
            this.healthBarScale.y = (this.hitAnimationCurve.Evaluate(this.timeSinceHit) - 1f) * this.scaleModifier + 1f;
            this.healthBar.transform.localScale = this.healthBarScale;
        }

        if (this.timeUntilRevealCatchup < 0f)
        {
            Vector2 sizeReveal = this.healthBarReveal.rectTransform.sizeDelta;
            // revealCatchupSpeed is in width units per second and the width never drops below 0;
            // catchingUp stays true until it reaches 0.
            sizeReveal.x = Mathf.Max(sizeReveal.x - (Time.deltaTime * this.revealCatchupSpeed), 0f);
            this.catchingUp = sizeReveal.x > 0f;
            this.healthBarReveal.rectTransform.sizeDelta = sizeReveal;
        }
    }
}
