/*
 * Steps the slider by a fixed amount on left/right navigation, measured from the value recorded at
 * the end of the previous frame, drag or move, so any other change to the value in the same frame
 * does not add to the step.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SliderMoveHandler : MonoBehaviour, IMoveHandler, IEndDragHandler
{
	private Slider slider;
	private float previousSliderValue;

	public float step = 0.1f;

	private void Awake()
	{
		slider = GetComponent<Slider>();
		if(slider != null)
		{
			previousSliderValue = slider.value;
		}
		else
		{
			// Without a Slider on the same object, the component removes itself.
			Destroy(this);
		}
	}

	private void LateUpdate()
	{
		previousSliderValue = slider.value;
	}

	public void OnMove(AxisEventData eventData)
	{
		if(eventData.moveDir == MoveDirection.Left)
		{
			// The Slider clamps to its own range, so a step past min or max stops at the limit.
			slider.value = previousSliderValue - step;
		}

		if(eventData.moveDir == MoveDirection.Right)
		{
			slider.value = previousSliderValue + step;
		}

		previousSliderValue = slider.value;
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		previousSliderValue = slider.value;
	}
}
