// Stand-in for Runtime Transform Gizmos (RTEditor): the level editor's object selection and gizmo state as plain
// components that hold what is set on them. Selection lists and the translation snap are real; no gizmo is drawn and
// no mouse picking happens.
using System.Collections.Generic;
using UnityEngine;

namespace RTEditor
{
    public enum GizmoType { Translation, Rotation, Scale }

    public abstract partial class MonoSingletonBase<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T instance;
        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = Object.FindObjectOfType<T>();
                    if (instance == null) instance = new GameObject(typeof(T).Name).AddComponent<T>();
                }
                return instance;
            }
        }
    }

    public static partial class RuntimeEditorApplication
    {
        public static bool RequiresUpdate;
        public static bool RequiresObjectClear;
    }

    public partial class ObjectSelectionSettings
    {
        public bool CanMultiSelect = true;
    }

    public partial class EditorObjectSelection : MonoSingletonBase<EditorObjectSelection>
    {
        readonly List<GameObject> selected = new List<GameObject>();
        public ObjectSelectionSettings ObjectSelectionSettings { get; } = new ObjectSelectionSettings();
        public List<GameObject> SelectedGameObjects => new List<GameObject>(selected);
        public int NumberOfSelectedObjects
        {
            get { selected.RemoveAll(o => o == null); return selected.Count; }
        }

        public void SelectGameObjectCollection(List<GameObject> gameObjects)
        {
            foreach (var o in gameObjects)
                if (o != null && !selected.Contains(o)) selected.Add(o);
        }

        public void DeselectAllObjects() => selected.Clear();
    }

    public static partial class ObjectSelectionChangedMessage
    {
        /// <summary>
        /// This has an empty body here, so no listener hears of a selection change. In RTEditor the
        /// message is delivered to the objects registered for it.
        /// </summary>
        public static void SendToInterestedListeners() { }
    }

    public partial class EditorGizmoSystem : MonoSingletonBase<EditorGizmoSystem>
    {
        public GizmoType ActiveGizmoType { get; set; } = GizmoType.Translation;
    }

    public partial class ActiveGizmoTypeChangeAction
    {
        readonly GizmoType oldType, newType;
        public ActiveGizmoTypeChangeAction(GizmoType oldType, GizmoType newType) { this.oldType = oldType; this.newType = newType; }
        public void Execute() => EditorGizmoSystem.Instance.ActiveGizmoType = newType;
    }

    public abstract partial class Gizmo : MonoBehaviour { }

    public partial class RotationGizmo : Gizmo
    {
        public bool[] showAxes = { true, true, true };
    }

    public partial class ScaleGizmo : Gizmo { }

    public partial class SnapSettings
    {
        public float StepValueInWorldUnits = 1f;
    }

    public partial class TranslationGizmo : Gizmo
    {
        public SnapSettings SnapSettings { get; } = new SnapSettings();

        // Moves the object so that its position less the offset lies on the snap grid.
        public void SnapObject(GameObject gameObject, Vector3 offset)
        {
            float step = SnapSettings.StepValueInWorldUnits;
            if (gameObject == null || step <= 0f) return;
            Vector3 p = gameObject.transform.position - offset;
            p = new Vector3(Mathf.Round(p.x / step) * step, Mathf.Round(p.y / step) * step, Mathf.Round(p.z / step) * step);
            gameObject.transform.position = p + offset;
        }
    }

    public partial class EditorCameraBackground
    {
        public bool IsVisible = true;
    }

    public partial class EditorCamera : MonoBehaviour
    {
        public EditorCameraBackground Background { get; } = new EditorCameraBackground();
    }

    public static partial class GameObjectExtensions
    {
        public static List<GameObject> GetAllChildrenIncludingSelf(this GameObject gameObject)
        {
            var result = new List<GameObject>();
            if (gameObject == null) return result;
            var pending = new Stack<Transform>();
            pending.Push(gameObject.transform);
            while (pending.Count > 0)
            {
                var t = pending.Pop();
                result.Add(t.gameObject);
                for (int i = t.childCount - 1; i >= 0; i--) pending.Push(t.GetChild(i));
            }
            return result;
        }

        // The objects of the collection none of whose ancestors is in the collection too.
        public static List<GameObject> GetParentsFromObjectCollection(this IEnumerable<GameObject> gameObjects)
        {
            var all = new HashSet<GameObject>();
            var ordered = new List<GameObject>();
            foreach (var o in gameObjects) if (o != null && all.Add(o)) ordered.Add(o);
            var result = new List<GameObject>();
            foreach (var o in ordered)
            {
                bool hasSelectedAncestor = false;
                for (var p = o.transform.parent; p != null && !hasSelectedAncestor; p = p.parent)
                    hasSelectedAncestor = all.Contains(p.gameObject);
                if (!hasSelectedAncestor) result.Add(o);
            }
            return result;
        }
    }
}
