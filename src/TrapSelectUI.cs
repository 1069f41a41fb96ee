/*
 * Shows a row of five IMGUI buttons, one per trap object; clicking one switches all five off
 * through DeactivateAll and then switches the chosen trap on, so after a click only that trap is
 * active.
 */
using UnityEngine;

public class TrapSelectUI : MonoBehaviour
{
    public GameObject spinningBlades;
    public GameObject spikePillar;
    public GameObject flameThrower;
    public GameObject firePit;
    public GameObject groundSpikes;

    private void OnGUI()
    {
        // The row must be closed by EndHorizontal on every pass, since Unity calls OnGUI several
        // times per frame for layout and for events.
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Spinning Blades"))
        {
            DeactivateAll();
            spinningBlades.SetActive(true);
        }
        if (GUILayout.Button("Spike Pillar"))
        {
            DeactivateAll();
            spikePillar.SetActive(true);
        }
        if (GUILayout.Button("Flame Thrower"))
        {
            DeactivateAll();
            flameThrower.SetActive(true);
        }
        if (GUILayout.Button("Fire Pit"))
        {
            DeactivateAll();
            firePit.SetActive(true);
        }
        if (GUILayout.Button("Ground Spikes"))
        {
            DeactivateAll();
            groundSpikes.SetActive(true);
        }
        GUILayout.EndHorizontal();
    }

    void DeactivateAll()
    {
        spinningBlades.SetActive(false);
        spikePillar.SetActive(false);
        flameThrower.SetActive(false);
        firePit.SetActive(false);
        groundSpikes.SetActive(false);
    }
}
