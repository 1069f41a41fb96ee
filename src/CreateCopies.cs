/*
 * Instantiates toCopy on a regular grid of positions, starting at this object's position and using
 * its rotation, either during Awake or during Start. Whichever method makes the copies also
 * disables the component, so the grid is built once.
 */
using UnityEngine;


public class CreateCopies : MonoBehaviour
{
    public GameObject toCopy;
    public int copyX = 10;
    public int copyY = 0;
    public int copyZ = 10;
    public float xSpacing = 1.0f;
    public float ySpacing = 1.0f;
    public float zSpacing = 1.0f;
    public bool skipOriginalSpace = true;
    public bool copyOnStart = false;

    private void Awake()
    {
        if (toCopy == null)
        {
            enabled = false;
            return;
        }

        // Copying in Awake happens when this object loads. copyOnStart defers copying to Start,
        // after the Awake calls of the scene's objects have run.
        if (!copyOnStart)
        {
            DoCopy();
        }
    }

    private void Start()
    {
        if (copyOnStart)
        {
            DoCopy();
        }
    }

    private void DoCopy()
    {
        enabled = false;
        Vector3 origin = transform.position;
        var originRot = transform.rotation;
        // Each loop runs count + 1 times, so the defaults (10, 0, 10) give 11 x 1 x 11 = 121
        // positions. Skipping the origin leaves 120 copies.
        for (int x = 0; x < copyX + 1; x++)
        {
            for (int y = 0; y < copyY + 1; y++)
            {
                for (int z = 0; z < copyZ + 1; z++)
                {
                    if (skipOriginalSpace && x == 0 && y == 0 && z == 0)
                    {
                        continue;
                    }
                    // The offsets run along the world axes and are not rotated by originRot. Only
                    // the copies' own rotation uses it.
                    Instantiate(toCopy, origin + new Vector3(x * xSpacing, y * ySpacing, z * zSpacing), originRot);
                }
            }
        }
    }
}
