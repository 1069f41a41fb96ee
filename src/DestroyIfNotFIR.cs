/*
 * On wake, removes its whole object when being in area 5 matches ifFir, and otherwise removes only
 * this component.
 */
using UnityEngine;

public class DestroyIfNotFIR : MonoBehaviour
{
    public bool ifFir;

    private void Awake()
    {
        if((Beneath.CurrentArea == 5) == ifFir)
        {
            Destroy(gameObject);
        }
        else
        {
            Destroy(this);
        }
    }
}
