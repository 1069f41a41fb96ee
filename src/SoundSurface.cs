/*
 * Marks an object with one surface type; left unset, it holds Concrete, the enum's zero value.
 */
using UnityEngine;

public class SoundSurface : MonoBehaviour
{
    public enum SurfaceType
    {
        Concrete,
        Carpet,
        Wood,
        Sand,
        Metal,
        Grate,
        Rock,
        Dirt,
        Deck,
        Water,
        Flesh,
        None
    }
    public SurfaceType surfaceType;
}
