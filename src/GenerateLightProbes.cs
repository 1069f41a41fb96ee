/*
 * Holds probe spacing, 4 horizontally and 2 vertically by default, and offers two editor context
 * menu commands on the component.
 */
using UnityEngine;

public class GenerateLightProbes : MonoBehaviour
{
    private Octree octree;

    private LightProbeGroup thisLightProbes;

    public float distanceBetweenProbesXZ = 4f;

    public float distanceBetweenProbesY = 2f;

    [ContextMenu("Create Probes")]
    private void DoGenerate()
    {
    }

    [ContextMenu("Add Ambient Light")]
    private void AddAmbientLight()
    {
    }
}
