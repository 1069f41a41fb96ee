/*
 * Switches renderer materials between lit and unlit to show a trap's light stages. The display is
 * either a bar with the first N stages lit, or a single lit stage. Trap uses the bar for timed
 * progress and the single stage for touch-trap states.
 */
using System;
using UnityEngine;

public class TrapLights : MonoBehaviour
{

	public LightStage[] stageRenderers;
	public int numLightStages = 3;
	
	/// <summary>
	/// -1 matches no stage, so the first SetLightsAsStage call always repaints.
	/// </summary>
	private int currentStages = -1;
	[Serializable]
	public class LightStage
	{
		public Renderer[] stageRenderers;
		public Material unlitMaterial;
		public Material litMaterial;
	}

	private int totalNumStages;
	void Awake()
	{
		totalNumStages = stageRenderers.Length;
	}
	
	public int GetStageFromAmount(float lightAmount)
	{
		// An amount of 0.7 with three stages gives floor(2.1) = 2.
		return Mathf.FloorToInt(lightAmount * numLightStages);
	}

	public bool SetLights(float lightAmount)
	{
		return SetLightsAsStage(Mathf.FloorToInt(lightAmount * numLightStages));
	}

	public bool SetLightsAsStage(int lightAmountAsStage)
	{
		bool changed = false;
		// Repaints only when the stage changes. The return value lets Trap send network updates
		// only on a change.
		if (lightAmountAsStage != currentStages)
		{
			currentStages = lightAmountAsStage;
			SetMaterials();
			changed = true;
		}
		return changed;
	}
	
	/// <summary>
	/// Lights only the entry at stageIndex. The index must be below stageRenderers.Length or the
	/// access throws, so Trap's stage 5 needs at least six entries.
	/// </summary>
	public void SetStage(int stageIndex)
	{
		for (int i = 0; i < totalNumStages; i++)
		{
			if (i != stageIndex)
			{
				var lightStage = stageRenderers[i];
				Material unlitMaterial = lightStage.unlitMaterial;
				Renderer[] renderers = lightStage.stageRenderers;
				for (int j = 0, count2 = renderers.Length; j < count2; j++)
				{
					renderers[j].sharedMaterial = unlitMaterial;
				}
			}
		}

		var lit = stageRenderers[stageIndex];
		Material litMaterial = lit.litMaterial;
		Renderer[] lightRenderers = lit.stageRenderers;
		for (int j = 0, count2 = lightRenderers.Length; j < count2; j++)
		{
			lightRenderers[j].sharedMaterial = litMaterial;
		}
	}
	
	/// <summary>
	/// Loops over numLightStages entries, not the array length. With currentStages 2, entries 0 and
	/// 1 are lit and entry 2 is unlit; an amount of 1 lights all three.
	/// </summary>
	private void SetMaterials()
	{
		for (int i = 0; i < numLightStages; i++)
		{
			var lightStage = stageRenderers[i];
			Material unlitMaterial = lightStage.unlitMaterial;
			Material litMaterial = lightStage.litMaterial;
			Renderer[] renderers = lightStage.stageRenderers;
			for (int j = 0, count2 = renderers.Length; j < count2; j++)
			{
				renderers[j].sharedMaterial = i < currentStages ? litMaterial : unlitMaterial;
			}
		}
	}
}
