/*
 * Hides its canvas group while GameManager.IsDead is set and restores full alpha when it clears,
 * removing itself if the object has no CanvasGroup.
 */
using UnityEngine;

public class HideCanvasGroupWhenDead : MonoBehaviour
{
    private CanvasGroup canvasGroup;
    private bool isDead = false;

    private void OnEnable()
    {
        this.canvasGroup = GetComponent<CanvasGroup>();

        if(this.canvasGroup == null)
        {
            GameObject.Destroy(this);
            return;
        }
    }

    private void Update()
    {
        // Acts only when the dead state changes, so alpha set elsewhere in between is left alone.
        if(this.isDead == false && GameManager.IsDead)
        {
            this.isDead = true;

            this.canvasGroup.alpha = 0f;
        }
        else if(this.isDead && GameManager.IsDead == false)
        {
            this.isDead = false;

            this.canvasGroup.alpha = 1f;
        }
    }
}
