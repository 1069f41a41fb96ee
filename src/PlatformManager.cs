/*
 * Declares a static platform setup hook whose body does nothing.
 */
using UnityEngine;
using UnityEngine.AI;

public class PlatformManager
{
    public static void SetupForPlatform()
    {
    }
}
