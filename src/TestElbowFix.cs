/*
 * From the context menu, also in edit mode, applies the x, y, z Euler rotation after the current
 * local rotation.
 */
using UnityEngine;


[ExecuteInEditMode]
public class TestElbowFix : MonoBehaviour
{
    public int[] t;

    public float x, y, z;

    void Start()
    {
        Quaternion a = transform.localRotation;

        transform.localRotation = a;
    }

    [ContextMenu("Do")]
	public void Do()
	{
        transform.localRotation *= Quaternion.Euler(x, y, z);
	}
}
