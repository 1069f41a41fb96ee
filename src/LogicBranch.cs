/*
 * Holds renderers for other code to use; it has no behaviour.
 */
using UnityEngine;

public class LogicBranch : MonoBehaviour
{
    public Renderer[] renderers;
}
