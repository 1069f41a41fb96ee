/*
 * Turns a group of renderers, lights and behaviours on or off together, based on a counter of
 * callers that want the object shown. Show raises or lowers the counter. The first call in a frame
 * that would flip the shown state queues the object with ObjectVisibilityManager, which later
 * calls UpdateVisibility to apply the change and clear the per-frame flag. A second Show overload
 * counts distinct caller ids in a four-slot table instead of counting plain calls. Context-menu
 * and Add methods fill or extend the component arrays.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectVisibility : MonoBehaviour
{
    /// <summary>
    /// Shown state as last applied; it changes only in UpdateVisibility and, when HideOnInit is
    /// set, in OnEnable.
    /// </summary>
    [SerializeField]
    private bool visible = true;

    public Renderer[] renderers;

    public Light[] lights;

    public Behaviour[] beneathCulls;

    public bool allowSubObjectCulling;

    public Bounds objectBounds;

    /// <summary>
    /// Number of callers currently wanting the object shown, clamped at zero and compared with
    /// visible to decide whether a change must be queued.
    /// </summary>
    private int numVisibleReferencers;

    /// <summary>
    /// Set once the object is queued, so later Show calls in the same frame do not queue it again;
    /// UpdateVisibility clears it.
    /// </summary>
    private bool changedThisFrame;

    /// <summary>
    /// Ids counted by Show(bool, int), packed from slot 0 up to numVisibleReferencers minus one;
    /// allocated only when allowSubObjectCulling is set at enable time.
    /// </summary>
    private int[] referencerIDs;

    private Transform thisTransform;

    private const int MaxReferencers = 4;

    public static bool HideOnInit = true;

    private void OnEnable()
    {
        thisTransform = GetComponent<Transform>();

        if (allowSubObjectCulling)
        {
            referencerIDs = new int[MaxReferencers];
        }

        // The object starts hidden, so the first Show(true) raises the counter from zero and
        // queues a switch on; beneath culls are not touched here.
        if (HideOnInit)
        {
            visible = false;
            ShowRenderers(false);
            ShowLights(false);
        }
    }

    private void OnDestroy()
    {
        renderers = null;
        lights = null;
        beneathCulls = null;

        referencerIDs = null;

        thisTransform = null;
    }

    public void Show(bool showObject)
    {
        // Example: two rooms each call Show(true), giving 2; one then calls Show(false), giving 1,
        // which still matches visible, so nothing is queued.
        numVisibleReferencers += showObject ? 1 : -1;

        if (numVisibleReferencers < 0)
        {
            numVisibleReferencers = 0;
        }

        // Only the first flip in a frame queues the object; if a hidden object gets Show(true)
        // then Show(false) in one frame, it is queued once and UpdateVisibility finds the counter
        // back at zero and changes nothing.
        if (changedThisFrame == false)
        {
            if ((visible && numVisibleReferencers == 0) || (!visible && numVisibleReferencers > 0))
            {
                changedThisFrame = true;
                ObjectVisibilityManager.ObjectChanged(this);
            }
        }
    }

    public void Show(bool showObject, int fromId)
    {
        bool foundThisId = false;
        bool moveToNextId = false;

        // Removing an id shifts every later slot left by one. Example: slots [7, 9] with a count
        // of 2 and Show(false, 7) leave 9 in slot 0, and the count drops to 1 below.
        for (int i = 0; i < numVisibleReferencers; i++)
        {
            if (referencerIDs[i] == fromId)
            {
                foundThisId = true;

                if (showObject == false && i != MaxReferencers - 1)
                {
                    moveToNextId = true;
                    referencerIDs[i] = referencerIDs[i + 1];
                    continue;
                }
            }

            if (moveToNextId && i != MaxReferencers - 1)
            {
                referencerIDs[i] = referencerIDs[i + 1];
                continue;
            }
        }

        // Showing an id that is already listed, or hiding one that is not, leaves the counter
        // alone, so repeated calls from one id count once.
        if ((foundThisId && showObject) || (!foundThisId && !showObject))
        {
            return;
        }

        if (showObject)
        {
            // Writes into the next free slot; a further distinct id once all MaxReferencers slots
            // are used is not tracked, as the object is already shown.
            if (numVisibleReferencers >= MaxReferencers)
            {
                return;
            }

            referencerIDs[numVisibleReferencers] = fromId;
        }

        numVisibleReferencers += showObject ? 1 : -1;

        if (changedThisFrame == false)
        {
            if ((visible && numVisibleReferencers == 0) || (!visible && numVisibleReferencers > 0))
            {
                changedThisFrame = true;
                ObjectVisibilityManager.ObjectChanged(this);
            }
        }
    }

    /// <summary>
    /// Only the centre follows the transform; the size keeps its serialized value.
    /// </summary>
    public void UpdateBounds()
    {
        objectBounds.center = thisTransform.position;
    }

    public void UpdateVisibility()
    {
        changedThisFrame = false;

        if (visible && numVisibleReferencers == 0)
        {
            visible = false;
            ShowRenderers(false);
            ShowLights(false);
            ShowBeneathCulls(false);
        }
        else if (!visible && numVisibleReferencers > 0)
        {
            visible = true;
            ShowRenderers(true);
            ShowLights(true);
            ShowBeneathCulls(true);
        }
    }

    /// <summary>
    /// The Unity object bool check skips null or destroyed entries.
    /// </summary>
    private void ShowRenderers(bool show)
    {
        int length = renderers.Length;

        for (int i = 0; i < length; i++)
        {
            if (renderers[i])
            {
                renderers[i].enabled = show;
            }
        }
    }

    private void ShowLights(bool show)
    {
        int length = lights.Length;

        for (int i = 0; i < length; i++)
        {
            if (lights[i])
            {
                lights[i].enabled = show;
            }
        }
    }

    private void ShowBeneathCulls(bool show)
    {
        int length = beneathCulls.Length;

        for (int i = 0; i < length; i++)
        {
            if (beneathCulls[i])
            {
                beneathCulls[i].enabled = show;
            }
        }
    }

    [ContextMenu("Add All Child Renderers")]
    public void AddAllChildRenderers()
    {
        AddAllChildRenderers(true, true);
    }

    /// <summary>
    /// GetComponentsInChildren includes this object's own renderers and skips inactive GameObjects.
    /// Disabled renderers are then dropped when asked, along with any under a WeaponBase or
    /// WeaponGun. After each RemoveAt, i and the length step back so the element that slid into
    /// slot i is checked too.
    /// </summary>
    public void AddAllChildRenderers(bool includeDisabledRenderers, bool ignoreIfWeaponParent = false)
    {
        List<Renderer> renderersSearched = new List<Renderer>();
        renderersSearched.AddRange(GetComponentsInChildren<Renderer>());

        int searchedLength = renderersSearched.Count;

        for (int i = 0; i < searchedLength; i++)
        {
            if (includeDisabledRenderers == false && renderersSearched[i].enabled == false)
            {
                renderersSearched.RemoveAt(i);
                i--;
                searchedLength--;
            }
            else if (ignoreIfWeaponParent && (renderersSearched[i].GetComponentInParent<WeaponBase>() || renderersSearched[i].GetComponentInParent<WeaponGun>()))            
            {
                renderersSearched.RemoveAt(i);
                i--;
                searchedLength--;
            }
        }

        renderers = renderersSearched.ToArray();
    }

    [ContextMenu("Add All Child Lights")]
    public void AddAllChildLights()
    {
        AddAllChildLights(true, true);
    }

    /// <summary>
    /// Works like the renderer version, but the weapon check covers WeaponBase only, and lights
    /// whose BeneathProp has dontCull set are dropped whatever the flags are.
    /// </summary>
    public void AddAllChildLights(bool includeDisabledRenderers, bool ignoreIfWeaponParent = false)
    {
        List<Light> lightsSearched = new List<Light>();
        lightsSearched.AddRange(GetComponentsInChildren<Light>());

        int searchedLength = lightsSearched.Count;

        for (int i = 0; i < searchedLength; i++)
        {
            if (includeDisabledRenderers == false && lightsSearched[i].enabled == false)
            {
                lightsSearched.RemoveAt(i);
                i--;
                searchedLength--;
            }
            else if ((ignoreIfWeaponParent && lightsSearched[i].GetComponentInParent<WeaponBase>()) || (lightsSearched[i].GetComponent<BeneathProp>() && lightsSearched[i].GetComponent<BeneathProp>().dontCull))
            {
                lightsSearched.RemoveAt(i);
                i--;
                searchedLength--;
            }
        }

        lights = lightsSearched.ToArray();
    }

    /// <summary>
    /// Grows the array by one and matches the new light's enabled state to visible, so it agrees
    /// with the group at once.
    /// </summary>
    public void AddLight(Light light)
    {
        int lengthBefore = lights.Length;
        System.Array.Resize(ref lights, lengthBefore + 1);

        lights[lengthBefore] = light;

        light.enabled = visible;
    }

    public void AddBeneathCull(Behaviour cull)
    {
        int lengthBefore = beneathCulls.Length;
        System.Array.Resize(ref beneathCulls, lengthBefore + 1);

        beneathCulls[lengthBefore] = cull;

        cull.enabled = visible;
    }

    [ContextMenu("Add All Beneath Culls")]
    public void AddAllBeneathCulls()
    {
        // Replaces the whole array with every BeneathCull on this object and its children, cast to
        // Behaviour.
        BeneathCull[] beneathCulls = GetComponentsInChildren<BeneathCull>();
        
        this.beneathCulls = new Behaviour[beneathCulls.Length];

        for (int i = 0; i < beneathCulls.Length; i++)
        {
            this.beneathCulls[i] = (Behaviour)beneathCulls[i];
        }
    }
}
