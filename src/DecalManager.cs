/*
 * Keeps one scene-wide registry of Decal2 instances: Awake publishes the component through
 * Instance, Start maps each DecalType name to its array index, and CreateDecal builds a Decal2 and
 * stores it. Each frame Update ages every decal, fades its material alpha once its lifeTime
 * passes, and destroys it after decalFadeTime more seconds; DestroyDecal and
 * DestroyDecalImmediately remove one early.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DecalManager : MonoBehaviour
{
	static DecalManager instance;

	public float decalLifetime = 15;
	public float decalFadeTime = 2;	
	public DecalType[] decalTypes;

	public MeshFilter testMeshF;

	Dictionary<string, int> decalMap = new Dictionary<string, int>();
	private List<Decal2> decals = new List<Decal2>();

	void Awake()
	{
		instance = this;
	}

	public static DecalManager Instance
	{
		get{return instance;}
	}

	// Use this for initialization
	void Start()
	{
		for(int i=0; i<decalTypes.Length; i++)
		{
			string decalName = decalTypes[i].name;
			// The first type with a given name wins; later duplicates are only logged.
			if(!decalMap.ContainsKey(decalName))
				decalMap[decalName] = i;
			else
				Debug.Log("Multiple Decal Types in Decal Manager with the same name");
		}			
	}

	// Update is called once per frame
	void Update()
	{
		//CreateDecal("Blood", testMeshF.transform, testMeshF.sharedMesh, new Vector3(UnityEngine.Random.Range(-5.0f, 5.0f), 0, UnityEngine.Random.Range(-5.0f, 5.0f)), Vector3.up, Quaternion.AngleAxis(UnityEngine.Random.Range(0.0f, 360.0f), Vector3.up) * Vector3.right);

		for(int i=decals.Count-1; i>=0; i--)
		{
			// Iterating from the end lets RemoveAt drop the current entry without skipping the
			// next one.
			Decal2 d = decals[i];
			d.Update();
			if(d.TimeAlive>d.lifeTime)
			{
				Color col = d.DecalRenderer.material.color;
				// Alpha falls linearly from 1 to 0 over decalFadeTime: with lifeTime 15 and
				// decalFadeTime 2, an age of 16 gives 1 - 0.5 = 0.5. Reading Renderer.material
				// gives the renderer its own material copy, so other decals sharing decalMaterial
				// keep their alpha.
				col = new Color(col.r, col.g, col.b, 1.0f - (Mathf.Lerp(0.0f, 1.0f, Mathf.Clamp((d.TimeAlive - d.lifeTime) / decalFadeTime, 0, 1))));
				d.DecalRenderer.material.color = col;

				if(d.TimeAlive>d.lifeTime+decalFadeTime)
				{
					DeleteDecal(d);
					decals.RemoveAt(i);
				}
			}
		}
	}

	public Decal2 CreateDecal(string decalType, Transform attachTo, Mesh hitMesh, Vector3 position, Vector3 normal, Vector3 tangent)
	{
		// Unknown type names return null and create nothing.
		if(!decalMap.ContainsKey(decalType))
			return null;
		DecalType type = decalTypes[decalMap[decalType]];

		return CreateDecal(type.name, type.decalMaterial, type.lifeTime, type.size, attachTo, hitMesh, position, normal, tangent);
	}

	public Decal2 CreateDecal(string pName, Material pDecalMaterial, float pLifeTime, Vector3 pSize, Transform attachTo, Mesh hitMesh, Vector3 position, Vector3 normal, Vector3 tangent)
	{
		Decal2 d = new Decal2(pName, pDecalMaterial, pLifeTime, pSize, attachTo, hitMesh, position, normal, tangent);
		decals.Add(d);
		return d;
	}

	public void DestroyDecal(Decal2 decal)
	{
		for(int i=decals.Count-1; i>=0; i--)
		{
			if(decals[i]==decal)
			{
				DeleteDecal(decal);
				decals.RemoveAt(i);
			}
		}
	}

	public void DestroyDecalImmediately(Decal2 decal)
	{
		for(int i=decals.Count-1; i>=0; i--)
		{
			if(decals[i]==decal)
			{
				DeleteDecal(decal, true);
				decals.RemoveAt(i);
			}
		}
	}

	private void DeleteDecal(Decal2 decal)
	{
		DeleteDecal(decal, false);
	}

	private void DeleteDecal(Decal2 decal, bool immediate)
	{
		// The material is destroyed only once fading has started, because only then has Update
		// read Renderer.material and created a per-renderer copy; Destroy defers removal to the
		// end of the frame, DestroyImmediate removes at once.
		if(!immediate)
		{
			if(decal.TimeAlive>decal.lifeTime)
				Destroy(decal.DecalRenderer.material);
			Destroy(decal.DecalMesh);
			Destroy(decal.GOB);
		}else
		{
			if(decal.TimeAlive>decal.lifeTime)
				DestroyImmediate(decal.DecalRenderer.material);
			DestroyImmediate(decal.DecalMesh);
			DestroyImmediate(decal.GOB);		
		}
	}
}
