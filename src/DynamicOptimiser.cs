/*
 * Measures frame throughput over 6-second unscaled windows and, when a window averages under 21
 * fps, steps through an ordered list of stages that lower graphics options or render resolution.
 * The stages are applied one at a time until one makes a change. OptimisationLevel remembers how
 * far down the list it has got. On a first run, windows that are fast enough while
 * EntityManager.EveryoneIsAngry is set can switch the optimiser off altogether.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DynamicOptimiser : MonoBehaviour
{
	public class OptimisationStage
	{
		public short[] graphicsOptions;

		public int[] qualities;

		public float resolutionRatio = 1f;

		public OptimisationStage()
		{
		}

		public OptimisationStage(short graphicsOption, int quality, float resolution)
		{
			// A negative option makes a stage that only changes resolution.
			if (graphicsOption >= 0)
			{
				graphicsOptions = new short[1] { graphicsOption };
				qualities = new int[1] { quality };
			}
			resolutionRatio = resolution;
		}

		public bool ApplyStage()
		{
			bool result = false;
			if (graphicsOptions != null)
			{
				int i = 0;
				for (int count = graphicsOptions.Length; i < count; i++)
				{
					short option = graphicsOptions[i];
					int graphicsOptionQuality = GraphicsManager.GetGraphicsOptionQuality(option);
					// For options 58 and 55 the stage applies when the current quality is below
					// its target; for every other option it applies when the current quality is
					// above it.
					if (option == 58 || option == 55)
					{
						if (graphicsOptionQuality < qualities[i])
						{
							GraphicsManager.SetGraphicsOptionQuality(option, qualities[i]);
							result = true;
						}
					}
					else if (graphicsOptionQuality > qualities[i])
					{
						GraphicsManager.SetGraphicsOptionQuality(option, qualities[i]);
						result = true;
					}
				}
			}
			if (resolutionRatio < 1f)
			{
				int width = 0;
				int height = 0;
				GraphicsManager.GetNativeResolutionint(ref width, ref height);
				// Native size is capped at 1920x1080 first: 2560x1440 at a ratio of 0.75 targets
				// 1440x810.
				if (width > 1920)
				{
					width = 1920;
				}
				if (height > 1080)
				{
					height = 1080;
				}
				int targetWidth = Mathf.CeilToInt(width * resolutionRatio);
				int targetHeight = Mathf.CeilToInt(height * resolutionRatio);
				if (targetWidth < Screen.width || targetHeight < Screen.height)
				{
					// Applies only if the target is smaller than the screen in either dimension
					// and is at least 640 wide or 480 tall.
					if (targetWidth >= 640 || targetHeight >= 480)
					{
						int bestIndex = -1;
						int bestDifference = 10000000;
						int i = 0;
						for (int resolutionCount = DynamicOptimiser.NativeRatioResolutions.Length; i < resolutionCount; i++)
						{
							// Picks the native-ratio resolution whose width is closest to the
							// target. It is set only if it still passes the size checks, but the
							// stage reports success either way.
							int difference = Mathf.Abs(DynamicOptimiser.NativeRatioResolutions[i].width - targetWidth);
							if (difference < bestDifference)
							{
								bestDifference = difference;
								bestIndex = i;
							}
						}
						if (bestIndex >= 0)
						{
							targetWidth = DynamicOptimiser.NativeRatioResolutions[bestIndex].width;
							targetHeight = DynamicOptimiser.NativeRatioResolutions[bestIndex].height;
							if ((targetWidth < Screen.width || targetHeight < Screen.height) && (targetWidth >= 640 || targetHeight >= 480))
							{
								GraphicsManager.SetResolution(DynamicOptimiser.NativeRatioResolutions[bestIndex].width, DynamicOptimiser.NativeRatioResolutions[bestIndex].height, Screen.fullScreen, -1, force: false);
							}
						}
						result = true;
					}
				}
			}
			return result;
		}
	}

	public static bool IgnoreFrame;

	public List<OptimisationStage> stages = new List<OptimisationStage>(16);

	public static int OptimisationLevel;

	public static Resolution[] NativeRatioResolutions;

	private const int NumCapturePeriodsToIgnore = 1;

	private const float CapturePeriodLength = 6f;

	private const int DesiredFrameRate = 21;

	private const int MinDesiredFramesInPeriod = 126;

	private const int FastFrameRate = 54;

	private const int MinFastFramesInPeriod = 324;

	private int CapturePeriods;

	private float currentCapturePeriod;

	private int numFramesInPeriod;

	private const int NumFastPeriodsBeforeFirstTimeDisable = 5;

	private int numCapturePeriodsOverFastTime;

	private bool wasPaused;

	private void Awake()
	{
		OptimisationLevel = 0;
		// Stages run in this order, so earlier entries are tried before later ones; the 58 and 55
		// entries repeat with rising targets.
		stages.Add(new OptimisationStage(58, 1, 1f));
		stages.Add(new OptimisationStage(51, 0, 1f));
		stages.Add(new OptimisationStage(-1, 0, 0.75f));
		stages.Add(new OptimisationStage(53, 0, 1f));
		stages.Add(new OptimisationStage(56, 1, 1f));
		stages.Add(new OptimisationStage(50, 0, 1f));
		stages.Add(new OptimisationStage(58, 2, 1f));
		stages.Add(new OptimisationStage(55, 2, 1f));
		stages.Add(new OptimisationStage(-1, 0, 2f / 3f));
		stages.Add(new OptimisationStage(56, 0, 1f));
		stages.Add(new OptimisationStage(58, 3, 1f));
		stages.Add(new OptimisationStage(57, 0, 1f));
		stages.Add(new OptimisationStage(52, 0, 1f));
		int width = 0;
		int height = 0;
		GraphicsManager.GetNativeResolutionint(ref width, ref height);
		// Keeps only resolutions matching the native aspect, such as 1920/1080 = 1.778.
		NativeRatioResolutions = GraphicsManager.GetResolutionsWithRatio(width * 1f / (height * 1f));
	}

	private void Update()
	{
		// Skips timing while paused, on the frame after unpausing, while the optimiser is off, or
		// for one frame after IgnoreFrame is set, so hitches from these cases are not counted.
		if (GameManager.Paused || wasPaused || IgnoreFrame || !GraphicsManager.UseDynamicOptimiser)
		{
			IgnoreFrame = false;
		}
		else
		{
			currentCapturePeriod += TimeScaleManager.UnscaledUnPausedDeltaTime;
			numFramesInPeriod++;
			if (currentCapturePeriod > CapturePeriodLength)
			{
				CapturePeriods++;
				// The first window is ignored.
				if (CapturePeriods > NumCapturePeriodsToIgnore)
				{
					// 126 frames in 6 seconds is 21 fps.
					if (numFramesInPeriod < MinDesiredFramesInPeriod)
					{
						bool stageApplied;
						// Stages that change nothing are passed over, and the level moves on
						// either way. The loop ends once one stage applies or the list runs out.
						do
						{
							if (OptimisationLevel >= stages.Count)
							{
								break;
							}
							stageApplied = stages[OptimisationLevel].ApplyStage();
							if (stageApplied)
							{
								Debug.Log("DynamicOptimiser: Apply Stage " + OptimisationLevel);
								DebugInfo.ShowInfo("Graphics settings automatically lowered to increase performance\nDynamic Settings Optimisation can be disabled in the Graphics Options", 4.5f);
							}
							OptimisationLevel++;
							if (OptimisationLevel >= stages.Count)
							{
								break;
							}
						}
						while (!stageApplied);
					}
					else if (GraphicsManager.UseDynamicOptimiserFirstTime && numFramesInPeriod >= MinFastFramesInPeriod && EntityManager.EveryoneIsAngry)
					{
						numCapturePeriodsOverFastTime++;
						if (numCapturePeriodsOverFastTime >= NumFastPeriodsBeforeFirstTimeDisable)
						{
							GraphicsManager.SetDynamicOptimisationFirstTime(firstTime: false);
							if (GraphicsManager.UseDynamicOptimiser)
							{
								GraphicsManager.SetDynamicOptimisation(dynamicOptimisation: false);
							}
						}
					}
				}
				// Both counters restart at the end of every window, whichever branch ran.
				currentCapturePeriod = 0f;
				numFramesInPeriod = 0;
			}
			IgnoreFrame = false;
		}
		wasPaused = GameManager.Paused;
	}
}
