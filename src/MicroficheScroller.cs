/*
 * Drives a strip of three RawImage slots that spins through random filler images and lands on a
 * requested texture. ScrollToImage sets the target, a run timer and the phase flags. LateUpdate
 * then ramps the speed, moves the scroller, and recycles a slot each time the offset passes one
 * frame height. After the timer runs out it walks the stop sequence: it puts the target in the
 * incoming slot, slows, reverses and creeps back to zero. On landing it starts ZoomRoutine; both
 * zoom coroutines share zoomRoutineCount, so the newest cancels older ones.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class MicroficheScroller : MonoBehaviour
{
	private const string AnimationName = "Take 001";

	private const float AnimationSpeed = 3f;

	private const float MaxScrollTime = 4f;

	/// <summary>
	/// Height of one image slot in scroller local units. The offset is kept within plus or minus
	/// this, and each crossing shifts the slots by one.
	/// </summary>
	private const float SingleFrameHeight = 2.01f;

	private const float FullScrollSpeed = 10f;

	private const float SlowScrollSpeedMin = 0.8f;

	private const float SlowScrollSpeedMax = 1f;

	private const float StopScrollSpeed = 0.3f;

	private const float ScrollSpeedChangeSpeedMin = 22.5f;

	private const float ScrollSpeedChangeSpeedMax = 17.5f;

	/// <summary>
	/// Equals 1 / FullScrollSpeed, so speed * this maps 0..10 to 0..1. At full speed the animation
	/// runs at 3 and the loop volume is 0.3.
	/// </summary>
	private const float FullScrollSpeedRecip = 0.1f;

	private const float MotionBlurMultiplyMin = 3f;

	private const float MotionBlurMultiplyMax = 50f;

	private const float ZoomMin = 1f;

	private const float ZoomMax = 1.07f;

	private const float ScrollAudioVolume = 0.3f;

	public Transform scroller;

	public Transform motionBlurQuad;

	public Transform focusKnob;

	public AmplifyMotionFake fakeMotion;

	public Animation thisAnimation;

	public Texture desiredImage;

	public Texture[] inBetweenImages;

	public RawImage[] images;

	/// <summary>
	/// True while the scrollTime countdown is still running. Once it is false, the next frame wrap
	/// at FullScrollSpeed begins the stop sequence.
	/// </summary>
	public bool scroll;

	public bool isScrolling;

	public bool stopScroll;

	/// <summary>
	/// Stop sequence flags, in order: fixDirection (target placed in the incoming slot, slowing
	/// down), then changingDirectionA (slowing below StopScrollSpeed), then changingDirectionB
	/// (reversed, speeding back up to slowScrollSpeed until the offset crosses zero).
	/// </summary>
	public bool fixDirection;

	public bool changingDirectionA;

	public bool changingDirectionB;

	public bool scrollUp = true;

	public AudioSource audioScrollLoop;

	private float scrollTime;

	private float scrollSpeed;

	private float scrollSpeedChangeSpeed = 20f;

	private float slowScrollSpeed = 0.8f;

	/// <summary>
	/// Offset of the scroller within the current frame. Only y changes, and it is written to the
	/// scroller every LateUpdate.
	/// </summary>
	private Vector3 scrollPos;

	public CanvasGroup modifiersGroup;

	/// <summary>
	/// Net count of up (+1) and down (-1) requests since scrolling last started. ScrollToImage uses
	/// it to decide whether a request adds time.
	/// </summary>
	private int dirCount;

	/// <summary>
	/// Generation number for the zoom coroutines. Each coroutine captures it at start and quits
	/// once a newer one has bumped it.
	/// </summary>
	private int zoomRoutineCount;

	private void OnEnable()
	{
	}

	private void LateUpdate()
	{
		if (scroll)
		{
			// Only the timer stops here; the motion keeps going until the stop sequence ends it.
			scrollTime -= Time.deltaTime;
			if (scrollTime <= 0f)
			{
				scrollTime = 0f;
				scroll = false;
			}
		}
		// After reversing, speed rises only up to slowScrollSpeed, so the strip creeps back to its
		// rest position.
		if (changingDirectionB)
		{
			if (scrollSpeed < slowScrollSpeed)
			{
				scrollSpeed += scrollSpeedChangeSpeed * Time.deltaTime;
				if (scrollSpeed > slowScrollSpeed)
				{
					scrollSpeed = slowScrollSpeed;
				}
			}
		}
		else if (isScrolling && !stopScroll && scrollSpeed < FullScrollSpeed)
		{
			scrollSpeed += scrollSpeedChangeSpeed * Time.deltaTime;
			if (scrollSpeed > FullScrollSpeed)
			{
				scrollSpeed = FullScrollSpeed;
			}
		}
		else if (stopScroll)
		{
			// Decelerates. Outside the reversal phases speed is floored at slowScrollSpeed, so the
			// strip keeps moving until it reaches its stop.
			scrollSpeed -= scrollSpeedChangeSpeed * Time.deltaTime;
			if (changingDirectionA)
			{
				if (scrollSpeed < StopScrollSpeed)
				{
					changingDirectionA = false;
					changingDirectionB = true;
					scrollUp = !scrollUp;
				}
			}
			else if (!changingDirectionB && scrollSpeed < slowScrollSpeed)
			{
				scrollSpeed = slowScrollSpeed;
			}
			// Once the speed is at or below slowScrollSpeed, the target goes straight into the
			// centre slot and the reversal phase begins.
			if (fixDirection && scrollSpeed <= slowScrollSpeed)
			{
				if (images[1].texture != desiredImage)
				{
					images[1].texture = desiredImage;
				}
				changingDirectionA = true;
				fixDirection = false;
			}
		}
		if (isScrolling)
		{
			scrollPos.y += scrollSpeed * ((!scrollUp) ? (-1f) : 1f) * Time.deltaTime;
			bool reachedStopPoint = false;
			// In the final approach the strip stops as soon as the offset crosses zero in the
			// travel direction, e.g. moving down from 0.4 to -0.02.
			if (stopScroll && !changingDirectionA && !fixDirection)
			{
				if (!scrollUp && scrollPos.y < 0f)
				{
					reachedStopPoint = true;
				}
				else if (scrollUp && scrollPos.y > 0f)
				{
					reachedStopPoint = true;
				}
			}
			else
			{
				// While travelling, each full frame of offset recycles one slot. With the timer
				// expired and the speed at FullScrollSpeed, a wrap triggers the stop.
				while (scrollPos.y < -SingleFrameHeight)
				{
					scrollPos.y += SingleFrameHeight;
					ShiftImagesDown();
					if (!scroll && scrollSpeed >= FullScrollSpeed)
					{
						reachedStopPoint = true;
					}
				}
				while (scrollPos.y > SingleFrameHeight)
				{
					scrollPos.y -= SingleFrameHeight;
					ShiftImagesUp();
					if (!scroll && scrollSpeed >= FullScrollSpeed)
					{
						reachedStopPoint = true;
					}
				}
			}
			if (reachedStopPoint)
			{
				// Final landing: motion and offset are reset and the settle zoom starts. If the
				// centre slot does not hold the target, it is set and an error is logged. Both
				// neighbours then get random filler.
				if (!fixDirection && stopScroll)
				{
					scrollSpeed = 0f;
					isScrolling = false;
					scrollPos.y = 0f;
					StartCoroutine(ZoomRoutine());
					if (images[1].texture != desiredImage)
					{
						images[1].texture = desiredImage;
						Debug.LogError("WRONG IMAGE");
					}
					images[0].texture = inBetweenImages[Random.Range(0, inBetweenImages.Length)];
					images[2].texture = inBetweenImages[Random.Range(0, inBetweenImages.Length)];
				}
				else
				{
					// First trigger: the target goes into the slot that the next shift in this
					// direction brings to the centre (slot 0 when moving up, slot 2 when moving
					// down).
					if (scrollUp)
					{
						images[0].texture = desiredImage;
					}
					else
					{
						images[2].texture = desiredImage;
					}
					fixDirection = true;
				}
				// Set in both cases, so the speed logic switches to deceleration.
				stopScroll = true;
			}
			// Animation speed follows scroll speed and direction, e.g. a speed of 5 moving down
			// gives -5 * 0.1 * 3 = -1.5.
			thisAnimation["Take 001"].speed = ((!scrollUp) ? (-1) : 1) * scrollSpeed * FullScrollSpeedRecip * AnimationSpeed;
			audioScrollLoop.volume = scrollSpeed * FullScrollSpeedRecip * ScrollAudioVolume;
			// The modifier UI is hidden while moving and shown again once at rest.
			modifiersGroup.alpha = 0f;
		}
		else
		{
			thisAnimation["Take 001"].speed = 0f;
			audioScrollLoop.volume = 0f;
			scrollPos.y = 0f;
			modifiersGroup.alpha = 1f;
		}
		scroller.transform.localPosition = scrollPos;
		fakeMotion.CaptureMovement();
	}

	/// <summary>
	/// Called when the offset drops below -SingleFrameHeight. Contents move one slot toward slot 0,
	/// and slot 2 gets random filler.
	/// </summary>
	private void ShiftImagesDown()
	{
		images[0].texture = images[1].mainTexture;
		images[1].texture = images[2].mainTexture;
		images[2].texture = inBetweenImages[Random.Range(0, inBetweenImages.Length)];
	}

	/// <summary>
	/// Called when the offset rises above SingleFrameHeight. Contents move one slot toward slot 2,
	/// and slot 0 gets random filler.
	/// </summary>
	private void ShiftImagesUp()
	{
		images[2].texture = images[1].mainTexture;
		images[1].texture = images[0].mainTexture;
		images[0].texture = inBetweenImages[Random.Range(0, inBetweenImages.Length)];
	}

	[ContextMenu("Scroll")]
	public void Scroll()
	{
		scroll = true;
		stopScroll = false;
		isScrolling = true;
		fixDirection = false;
		changingDirectionA = false;
		changingDirectionB = false;
	}

	/// <summary>
	/// The parameter hides the field, so only the centre slot changes and desiredImage keeps its
	/// value.
	/// </summary>
	public void SetToImage(Texture desiredImage)
	{
		images[1].texture = desiredImage;
	}

	public void ScrollToImage(Texture image, float scrollTime, bool scrollUp)
	{
		// A request made at rest starts a fresh direction count.
		if (!isScrolling)
		{
			dirCount = 0;
		}
		// Time is added, capped at MaxScrollTime, unless the request opposes a net direction
		// already set. E.g. up, up, down gives dirCount 1, then 2; the down request sees 2, adds
		// nothing, and leaves dirCount at 1.
		if (scrollUp && dirCount > -1)
		{
			this.scrollTime = Mathf.Min(this.scrollTime + scrollTime, MaxScrollTime);
		}
		else if (!scrollUp && dirCount < 1)
		{
			this.scrollTime = Mathf.Min(this.scrollTime + scrollTime, MaxScrollTime);
		}
		dirCount += ((!scrollUp) ? (-1) : 1);
		scroll = true;
		stopScroll = false;
		isScrolling = true;
		fixDirection = false;
		changingDirectionA = false;
		changingDirectionB = false;
		desiredImage = image;
		this.scrollUp = scrollUp;
		// Acceleration and the slow approach speed are randomized for each request.
		scrollSpeedChangeSpeed = Random.Range(ScrollSpeedChangeSpeedMin, ScrollSpeedChangeSpeedMax);
		slowScrollSpeed = Random.Range(SlowScrollSpeedMin, SlowScrollSpeedMax);
		StartCoroutine(ZoomRoutineOne());
	}

	/// <summary>
	/// After 0.2 s, eases the scroller scale from its current value to a random 1..1.07 over
	/// 0.1–0.4 s. Because t * tR falls from 1 to 0, Lerp(to, from, ...) moves from 'from' to 'to'.
	/// </summary>
	private IEnumerator ZoomRoutineOne()
	{
		zoomRoutineCount++;
		int c = zoomRoutineCount;
		yield return new WaitForSeconds(0.2f);
		float t = Random.Range(0.1f, 0.4f);
		float tR = 1f / t;
		Vector3 from = scroller.localScale;
		Vector3 to = Vector3.one * Mathf.Lerp(ZoomMin, ZoomMax, Random.value);
		while (t > 0f)
		{
			if (c != zoomRoutineCount)
			{
				yield break;
			}
			// The blur quad is detached while the scale changes, so its world transform stays put,
			// and is then reattached.
			motionBlurQuad.parent = null;
			scroller.localScale = Vector3.Lerp(to, from, t * tR);
			motionBlurQuad.parent = scroller;
			t -= Time.deltaTime;
			if (t < 0f)
			{
				t = 0f;
			}
			yield return null;
		}
	}

	private IEnumerator ZoomRoutine()
	{
		zoomRoutineCount++;
		int c = zoomRoutineCount;
		// Integer Random.Range excludes 5, giving 2, 3 or 4. Since 3 becomes 4, there are always 2
		// or 4 zooms.
		int numZooms = Random.Range(2, 5);
		if (numZooms == 3 || numZooms > 4)
		{
			numZooms = 4;
		}
		for (int i = 0; i < numZooms; i++)
		{
			if (c != zoomRoutineCount)
			{
				yield break;
			}
			float t = Random.Range(0.1f, 0.4f);
			float tR = 1f / t;
			Vector3 from = scroller.localScale;
			Vector3 to = Vector3.one * Mathf.Lerp(ZoomMin, ZoomMax, Random.value);
			// The knob turns one way when zooming in and the other way when zooming out. The sign
			// uses the random target, even on the last zoom, where the target becomes 1.
			float rotateAmount = Mathf.Sign(to.x - from.x) * Random.Range(5f, 30f);
			if (i == numZooms - 1)
			{
				to = Vector3.one;
			}
			while (t > 0f)
			{
				if (c != zoomRoutineCount)
				{
					yield break;
				}
				motionBlurQuad.parent = null;
				scroller.localScale = Vector3.Lerp(to, from, t * tR);
				motionBlurQuad.parent = scroller;
				focusKnob.Rotate(0f, 0f, rotateAmount * Time.deltaTime);
				t -= Time.deltaTime;
				if (t < 0f)
				{
					t = 0f;
				}
				yield return null;
			}
		}
		// Reached only when not cancelled; a cancelled routine leaves the scale wherever it
		// stopped.
		scroller.localScale = Vector3.one;
	}
}
