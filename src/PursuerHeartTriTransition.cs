/*
 * Hides its parent and removes itself unless the trickster pursuer was killed; otherwise it hands
 * its rigidbody to physics once the katana is held.
 */
using UnityEngine;

public class PursuerHeartTriTransition : MonoBehaviour
{
    public Weapon katana;

    private void Start()
    {
        // ReSharper disable once Unity.NoNullPropagation
        if (!Beneath.TricksterPursuerKilled)
        {
            transform.parent.gameObject.SetActive(false);
            Destroy(this);
        }
    }

    private void Update()
    {
        if (katana.held)
        {
            GetComponent<Rigidbody>().isKinematic = false;
            Destroy(this);
        }
    }
}
