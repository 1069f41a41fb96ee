using UnityEngine;
using UnityEngine.AI;

public class PlatformDependence : MonoBehaviour
{
	public bool onPC = true;
	public bool onPS4 = true;
	public bool onXboxOne = true;
	public bool onSwitch = true;
	public bool onXboxSeries = true;
	public bool onPS5 = true;
	public bool onDefault = true;
	public bool overrideOnXboxSeries = false;
	public bool onXboxSeriesSOnly = false;
	public bool overrideOnPS5 = false;
	public bool doPCConsoleMode = false;
	public bool thisObject = true;
	public bool destroyObjects = false;
	public GameObject[] otherObjects;
	public Component[] behaviours;

    void Awake()
    {
		bool active = onDefault;
#if UNITY_PS4
		active = onPS4;
#elif UNITY_XBOXONE
		active = onXboxOne;
#elif UNITY_SWITCH
		active = onSwitch;
#elif UNITY_XBOXSERIES
		active = onXboxSeries;
#elif UNITY_PS5
		active = onPS5;
#elif UNITY_STANDALONE || UNITY_EDITOR
		active = onPC;
#endif

		int size = behaviours.Length;
		if(!active)
		{
			for(int i=0; i<size; i++)
			{
				Destroy(behaviours[i]);
			}
		}		
		
		if (!destroyObjects)
		{
			
			int length = otherObjects.Length;
			for (int i = 0; i < length; i++)
			{
				otherObjects[i].SetActive(active);
			}
				
			if(thisObject)
			{
				gameObject.SetActive(active);
			}
			
		}
		else if (!active)
		{
			
			int length = otherObjects.Length;
			for (int i = 0; i < length; i++)
			{
				Destroy(otherObjects[i]);
			}
			
			if(thisObject)
			{
				Destroy(gameObject);
			}
			
		}
		
		Destroy(this);
    }
}
