/*
 * Dresses one crowd figure when it starts. By chance it attaches extra prop prefabs to child
 * transforms whose names match body parts. It can also load body and face materials for a
 * configured appearance and choose an expression, then fire a random animation trigger. Start is a
 * coroutine so material loading can wait across frames. Setup applies the materials to the
 * renderers and, by default, removes this component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class CrowdMember : MonoBehaviour
{
    /// <summary>
    /// Animator trigger names; one is picked at random when animation setup runs.
    /// </summary>
    public string[] randomAnimation = new string[] { "SitA", "SitB", "SitC", "SitD" };

    public Renderer[] bodyRenderers;
    public Renderer[] faceRenderers;
    public bool autoSetup;
    public bool autoSetupAnimation;
    public EnemyAppearance autoEnemyAppearance;
    public EnemyAppearance.EnumEnemyAppearance eAutoEnemyAppearance;

    public Enemy.ExtraObject[] extraObjects;

    public bool mad;
    public bool wince;

    /// <summary>
    /// Filled by GetRandomMaterials; holds the face variants that wince and mad choose from.
    /// </summary>
    private Enemy.HeadMaterialGroupInstance headGroup;
    private Material body;
    private Material head;

    private void OnDestroy()
    {
        autoEnemyAppearance = null;
    }

    private IEnumerator Start()
    {
        var numExtra = extraObjects.Length;
        if (numExtra > 0)
        {
            var transforms = GetComponentsInChildren<Transform>();
            var numTransform = transforms.Length;

            for (int i = 0; i < numExtra; i++)
            {
                // Random.value lies in [0,1], so a chance of 0.25 attaches the extra about a
                // quarter of the time.
                if (UnityEngine.Random.value < extraObjects[i].chance)
                {
                    // The body-part enum value is used as an index into the name table.
                    var bodyPartName = ExtraEnemyObject.BodyPartNames[(int)extraObjects[i].extraEnemyObject.bodypart];

                    // Every child transform with the matching name gets its own copy, so duplicate
                    // names produce several extras.
                    for (int j = 0; j < numTransform; j++)
                    {
                        if (bodyPartName == transforms[j].name)
                        {
                            CreateExtraObjects(extraObjects[i], transforms[j]);
                        }
                    }
                }
            }
        }

        if (autoSetup && eAutoEnemyAppearance != EnemyAppearance.EnumEnemyAppearance.None)
        {
            autoEnemyAppearance = PTTRResourceManager.GetEnemyAppearance(eAutoEnemyAppearance);

            yield return StartCoroutine(GetRandomMaterials());

            BeneathHubCharacters bhc = GetComponent<BeneathHubCharacters>();

            yield return StartCoroutine(GetRandomMaterials());

            // Wince takes precedence over mad when both are set.
            if (wince || mad || bhc)
            {
                if (wince)
                {
                    head = headGroup.faceWince;
                }
                else if (mad)
                {
                    head = headGroup.faceMad;
                }

                if (bhc)
                {
                    // Passes the first face renderer, so faceRenderers must have at least one
                    // entry here.
                    bhc.Setup(headGroup, faceRenderers[0], wince, mad);
                }
            }

            if (randomAnimation != null && randomAnimation.Length > 0)
            {
                GetComponent<Animator>().SetTrigger(randomAnimation[UnityEngine.Random.Range(0, randomAnimation.Length)]);
            }

            Setup(body, head);
        }
        else if (autoSetupAnimation && randomAnimation != null && randomAnimation.Length > 0)
        {
            GetComponent<Animator>().SetTrigger(randomAnimation[UnityEngine.Random.Range(0, randomAnimation.Length)]);
        }
    }

    /// <summary>
    /// While the body override reference is valid and no body is loaded yet, it polls the resource
    /// manager once per frame. It then loads a random head group with a random body index and takes
    /// that group's face and non-voxel body.
    /// </summary>
    public IEnumerator GetRandomMaterials()
    {
        while (autoEnemyAppearance.overrideBodyMaterialNonVoxelRef.RuntimeKeyIsValid() && body == null)
        {
            if (autoEnemyAppearance.overrideBodyMaterialNonVoxelRef.RuntimeKeyIsValid())
            {
                PTTRResourceManager.GetMaterial(autoEnemyAppearance.overrideBodyMaterialNonVoxelRef, out body);
            }

            yield return null;
        }

        headGroup = new Enemy.HeadMaterialGroupInstance();

        var group = autoEnemyAppearance.overrideHeadMaterial[UnityEngine.Random.Range(0, autoEnemyAppearance.overrideHeadMaterial.Length)];
        yield return StartCoroutine(headGroup.LoadMaterialsPlusBody(group, UnityEngine.Random.Range(0, group.randomBodyMaterials.Length)));
        head = headGroup.face;
        body = headGroup.bodyNonVoxel;
    }

    /// <summary>
    /// Assigns sharedMaterial, which changes the renderer's material without making a per-renderer
    /// copy. Destroy(this) removes only this component, not the figure.
    /// </summary>
    public void Setup(Material bodyMaterial, Material faceMaterial, bool destroyAfter = true)
    {
        var bLength = bodyRenderers.Length;
        for (int i = 0; i < bLength; i++)
        {
            bodyRenderers[i].sharedMaterial = bodyMaterial;
        }

        var fLength = faceRenderers.Length;
        for (int i = 0; i < fLength; i++)
        {
            faceRenderers[i].sharedMaterial = faceMaterial;
        }

        if (destroyAfter)
            Destroy(this);
    }

    public void SetHeadVisiblity(bool show)
    {
        var len = faceRenderers.Length;

        for (int i = 0; i < len; i++)
        {
            faceRenderers[i].enabled = show;
        }
    }

    public void SetBodyVisiblity(bool show)
    {
        var len = bodyRenderers.Length;

        for (int i = 0; i < len; i++)
        {
            bodyRenderers[i].enabled = show;
        }
    }

    void CreateExtraObjects(Enemy.ExtraObject extraObject, Transform parent)
    {
        var extra = extraObject.extraEnemyObject;
        var ch = GameObject.Instantiate(extra.prefab);

        var t = ch.transform;
        // Local position and rotation are set right after parenting, so the extra's placement
        // comes entirely from the extra's own data.
        t.SetParent(parent, true);
        t.localPosition = extra.localPosition;
        t.localRotation = Quaternion.Euler(extra.localRotation);

        if (!extra.allowCollision)
        {
            var cols = ch.GetComponentsInChildren<Collider>();
            var numCols = cols.Length;

            for (int i = 0; i < numCols; i++)
            {
                cols[i].enabled = false;
            }
        }

        // Rigidbodies are always made kinematic so physics cannot pull the extra off the bone it
        // follows.
        var rBs = ch.GetComponentsInChildren<Rigidbody>();
        var numRBs = rBs.Length;

        for (int i = 0; i < numRBs; i++)
        {
            rBs[i].isKinematic = true;
        }
    }
}
