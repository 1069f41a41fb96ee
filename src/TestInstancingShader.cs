/*
 * Builds the same 20×20×20 grid of random meshes three times, 8000 objects per set and 24000 in
 * all, so the three ways of giving each object one of several textures can be compared. The first
 * set uses one material per texture, the second uses a single shared material with a per-renderer
 * _TextureIndex property block over a Texture2DArray, and the third uses one array material per
 * index. Space cycles which parent is active, and OnDestroy frees every material and the array
 * that Start created.
 */
using UnityEngine;

public class TestInstancingShader : MonoBehaviour {

    public GameObject[] meshOptions;
    public Material regularMat;

    public Material instanceMat;
    Material instanceMatInstance;

    public Material arrayMat;

    public Texture2D[] textureOptions;

    public Transform parentRegular;
    public Transform parentInstance;
    public Transform parentArray;

    int state;

    /// <summary>
    /// Width and height of every array slice; CopyTexture needs each entry in textureOptions to
    /// match this size and the first texture's format.
    /// </summary>
    int texSize = 1024;

    Texture2DArray texArray;
    Material[] mats;
    Material[] arrayMats;

    /// <summary>
    /// Materials made with new Material and the created Texture2DArray are not owned by the scene,
    /// so they are destroyed explicitly and the references cleared.
    /// </summary>
    private void OnDestroy()
    {
        if (mats != null)
        {
            for (int i = 0; i < mats.Length; i++)
            {
                DestroyImmediate(mats[i]);
                mats[i] = null;
            }
            mats = null;
        }

        if (arrayMats != null)
        {
            for (int i = 0; i < arrayMats.Length; i++)
            {
                DestroyImmediate(arrayMats[i]);
                arrayMats[i] = null;
            }
            arrayMats = null;
        }

        if (instanceMatInstance != null)
        {
            DestroyImmediate(instanceMatInstance);
            instanceMatInstance = null;
        }

        if (texArray)
        {
            DestroyImmediate(texArray);
            texArray = null;
        }
    }

    void Start () {
        parentRegular.gameObject.SetActive(true);
        parentInstance.gameObject.SetActive(false);
        parentArray.gameObject.SetActive(false);

        // No mip chain is created (false), so only mip 0 of each source is copied, into slice i.
        texArray = new Texture2DArray(texSize, texSize, textureOptions.Length, textureOptions[0].format, false);
        for (int i = 0; i < textureOptions.Length; i++)
        {
            Graphics.CopyTexture(textureOptions[i], 0, 0, texArray, i, 0);
        }

        // A single copy of instanceMat is shared by the whole instanced set; the per-object slice
        // comes from the property block instead.
        instanceMatInstance = new Material(instanceMat);
        instanceMatInstance.SetTexture("_Textures", texArray);

        int size = textureOptions.Length;
        mats = new Material[size];
        for (int i = 0; i < size; i++)
        {
            Material m = new Material(regularMat);
            m.mainTexture = textureOptions[i];
            mats[i] = m;
        }

        arrayMats = new Material[size];
        for (int i = 0; i < size; i++)
        {
            Material m = new Material(arrayMat);
            m.SetTexture("_Textures", texArray);
            m.SetFloat("_TextureIndex", i);
            arrayMats[i] = m;
        }

        // One block is reused for every renderer, and _TextureIndex is set again before each
        // SetPropertyBlock call.
        MaterialPropertyBlock props = new MaterialPropertyBlock();

        for (int i = 0; i < 20; i++)
        {
            for (int j = 0; j < 20; j++)
            {
                for (int k = 0; k < 20; k++)
                {
                    GameObject inst = meshOptions[Random.Range(0, meshOptions.Length)];

                    GameObject testGo1 = Instantiate(inst, new Vector3(i * 1f, j * 1f, k * 1f), Quaternion.identity);
                    // The same random index picks the regular material, the property-block index
                    // and the array material, so all three sets show matching textures at each
                    // position.
                    int matInd = Random.Range(0, mats.Length);
                    testGo1.GetComponent<Renderer>().sharedMaterial = mats[matInd];
                    testGo1.transform.SetParent(parentRegular);

                    GameObject testGo2 = Instantiate(inst, new Vector3(i * 1f, j * 1f, k * 1f), Quaternion.identity);
                    testGo2.GetComponent<Renderer>().sharedMaterial = instanceMatInstance;
                    testGo2.transform.SetParent(parentInstance);
                    props.SetFloat("_TextureIndex", matInd);
                    testGo2.GetComponent<Renderer>().SetPropertyBlock(props);

                    GameObject testGo3 = Instantiate(inst, new Vector3(i * 1f, j * 1f, k * 1f), Quaternion.identity);
                    testGo3.GetComponent<Renderer>().sharedMaterial = arrayMats[matInd];
                    testGo3.transform.SetParent(parentArray);
                }
            }
        }
    }

    void Update () {
	    if(Input.GetKeyDown(KeyCode.Space))
        {
            state += 1;
            // The state cycles 0 → 1 → 2 → 0, and exactly one parent is active for each state.
            if(state >= 3)
            {
                state = 0;
            }

            parentRegular.gameObject.SetActive(state == 0);
            parentInstance.gameObject.SetActive(state == 1);
            parentArray.gameObject.SetActive(state == 2);
        }	
	}
}
