using System;
using UnityEngine;
#if UNITY_SWITCH
using UnityEngine.Experimental.Rendering;
#else
using UnityEngine.Rendering;
#endif
using HighlightPlus;

#pragma warning disable CS0660, CS0661

public class LevelEditorProxy : MonoBehaviour
{
	public LevelEditorObject levelEditorObject;

	public bool isWeapon;

	public bool isProp;

	public bool isCharacter;

	public bool isPlayer;

	public bool isStairs;

	public bool isWaypoint;

	public bool isPlatform;

	public bool isWaypointFollower;


	public bool canBeConnectedTo;

	public bool canConnectToProps;

	public bool canConnectToSpawners;

	public bool canConnectToCharacters;

	public bool canConnectToDoors;

	public bool canConnectToWaypoints;

	public bool canConnectToPlatforms;

	public bool canConnectToWaypointFollowers;

	public bool canOnlyConnectToOneProp;

	public bool canOnlyConnectToOneWaypoint;

	public bool canScale;

	public Transform scaleTransform;

	public bool canChangeMaterial;

	public bool hasLight;

	public bool canBeParented;

	public bool isStaticNav;

	public Vector3 snapOffset;

	public float iconYRotation;

	public Vector3 handHoldLocalPosition;

	public Quaternion handHoldLocalRotationInverse;

	public float iconExtentScale = 1f;

	public UGCExtraObjectInfo[] ugcExtraObjectInfo;

	[NonSerialized]
	public int selectionFrame;

	[NonSerialized]
	public int parentSelectionFrame;

	[NonSerialized]
	public ushort id;

	private void Awake()
	{
		NonSelectLayer();
	}

	public void NonSelectLayer()
	{
		gameObject.layer = isStaticNav ? LayerManager.StaticDefaultLayer : LayerManager.UnusedWeaponLayer;
		Transform[] children = transform.GetComponentsInChildren<Transform>(true);
		for (int i = 0; i < children.Length; ++i)
		{
			children[i].gameObject.layer = isStaticNav ? LayerManager.StaticDefaultLayer : LayerManager.UnusedWeaponLayer;
		}
	}

	public void SelectLayer()
	{
		gameObject.layer = (!isStairs && !isStaticNav) ? LayerManager.WaterLayer : LayerManager.StaticDefaultNoParticlesLayer;
		Transform[] children = transform.GetComponentsInChildren<Transform>(true);
		for (int i = 0; i < children.Length; ++i)
		{
			children[i].gameObject.layer = (!isStairs && !isStaticNav) ? LayerManager.WaterLayer : LayerManager.StaticDefaultNoParticlesLayer;
		}
	}

	[ContextMenu("Destroy non lights")]
	public void DestroyIfNoLight()
	{
		if (!GetComponentInChildren<AdvancedLight>())
		{
			DestroyImmediate(gameObject);
		}
	}
}
