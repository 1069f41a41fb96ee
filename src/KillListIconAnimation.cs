/*
 * Animates an icon into place. Begin takes its current position and scale as the end state and
 * starts 50 units higher at double scale. Update moves it back over one second, then disables the
 * component.
 */
using UnityEngine;

public class KillListIconAnimation : MonoBehaviour
{
  private float lTime = 1.0f;
  private bool running;

  private Vector3 pos1;
  private Vector3 pos2;

  private Vector3 scale1;
  private Vector3 scale2;

  public void Begin()
  {
    pos2 = this.transform.localPosition;
    pos1 = pos2;
    pos1.y += 50;

    scale2 = this.transform.localScale;
    scale1 = scale2 * 2;

    running = true;
  }

  private void Update()
  {
    if (running)
    {
      lTime -= Time.deltaTime;
      if (lTime < 0)
      {
        lTime = 0;
        this.transform.localPosition = pos2;
        this.transform.localScale = scale2;
        enabled = false;
      }
      else
      {
        // lTime counts down from 1 to 0, so the lerp moves from the raised, doubled state to the
        // resting one.
        transform.localPosition = Vector3.LerpUnclamped(pos2, pos1, lTime);
        transform.localScale = Vector3.LerpUnclamped(scale2, scale1, lTime);
      }
    }
  }
}
