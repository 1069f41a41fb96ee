/*
 * Declares types nested in ModuleLevelGenerator: a holder that pairs an Addressables load handle
 * with its module GameObject and a loaded flag, and an enum of room move attempt styles.
 */
using Pathfinding;
using UnityEngine;
using UnityEngine.AI;

public partial class ModuleLevelGenerator : MonoBehaviour
{
    public class AddressableModule
    {
        public AddressableModule(UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<GameObject> handle)
        {
            this.handle = handle;
        }

        public UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<GameObject> handle;
        public GameObject module;
        public bool loaded;
    }

    enum RoomMoveAttemptStyle
    {
        NoOtherAngles,
        FourDirections,
        Arc,
    }
}
