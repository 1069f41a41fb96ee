/*
 * Keeps a static list of QualityDependantShadows lights, which add themselves in OnEnable and
 * remove themselves in OnDisable. The static Update fades each light's intensity and shadow
 * strength by its squared distance to the main camera. Shadows are switched off when a light
 * passes its far shadow distance and its far shadow intensity is zero, and restored from
 * currentShadows when it comes back inside.
 */
using UnityEngine;
using System.Collections.Generic;

public static class LightCuller 
{
	public static List<QualityDependantShadows> lights = new List<QualityDependantShadows>();

	public static void Update()
	{
		if(CameraManager.MainCameraTransform())
		{
			Vector3 position = CameraManager.MainCameraTransform().position;

			float posX = position.x;
			float posY = position.y;
			float posZ = position.z;

			int lightCount = lights.Count;
			for(int i = 0; i < lightCount; i++)
			{
				QualityDependantShadows light = lights[i];

	            // Squared distances are compared with squared thresholds the light precomputed,
	            // which avoids a square root; t is clamped to 0..1. With close 20 and far 40, a
	            // light 30 units away gives 900 between 400 and 1600, so t is about 0.42.
	            float dist = PrideTor.DistanceSqr(light.positionX, light.positionY, light.positionZ, posX, posY, posZ);
	            float t = PrideTor.InverseLerpClamped(light.lightCloseDistanceSqr, light.lightFarDistanceSqr, dist);
	            float intensity = PrideTor.Lerp(light.lightIntensityClose, light.lightIntensityFar, t);
	            light.light.intensity = intensity;
				light.lodLightIntensity = intensity;

				if(light.doShadows)
				{
		            t = PrideTor.InverseLerpClamped(light.shadowCloseDistanceSqr, light.shadowFarDistanceSqr, dist);
		         
					//if the light is beyond the lod distance AND wasn't before, disable the shadows if they should be.
					if(t >= 1 && !light.beyondFar)
	                {
	            		light.beyondFar = true;
	            		if(light.shadowIntensityFar <= 0)
						{
            				light.light.shadows = LightShadows.None;
	            		}
	                }
					//if the light isn't beyond the lod distance AND was before, need to turn shadows back on.
					else if(t < 1 && light.beyondFar)
	                {
	                	light.beyondFar = false;
						light.light.shadows = light.currentShadows;
	                }

		            // Shadow strength still moves toward the far value while shadows are switched
		            // off.
		            float shadowIntensity = PrideTor.Lerp(light.shadowIntensityClose, light.shadowIntensityFar, t);
		            light.light.shadowStrength = shadowIntensity;
	        	}
			}
		}
	}

	public static void RegisterLight(QualityDependantShadows light)
	{
		lights.Add(light);
	}

	public static void DeregisterLight(QualityDependantShadows light)
	{
		lights.Remove(light);
	}

	public static void ClearReferences()
	{
		lights.Clear();
	}
}
