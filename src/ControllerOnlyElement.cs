using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Hides the element by setting its alpha to zero rather than disabling it, so its layout and
/// LateUpdate keep running.
/// </summary>
public class ControllerOnlyElement : MonoBehaviour
{
	/// <summary>
	/// Reference to a canvas renderer on this object - for UI objects
	/// </summary>
	private CanvasRenderer canvasRenderer;

	/// <summary>
	/// Reference to a canvas group on this object - for world space objects
	/// </summary>
	private CanvasGroup canvasGroup;
	
	/// <summary>
	/// Show or hide our graphic based on our controller state
	/// </summary>
	private bool isShowing = true;
	
	/// <summary>
	/// If set, only show while this object is selected in the UI
	/// </summary>
	public GameObject onlyShowIfSelected;
	
	void OnEnable()
	{
		// Get our canvas group and canvas renderer
		canvasGroup = GetComponent<CanvasGroup>();
		canvasRenderer = GetComponent<CanvasRenderer>();
		
		isShowing = InputSystem.ControllerFocused;
		
		// Determine if we should instead check for a selected object
		if (onlyShowIfSelected != null)
		{
			// When a selection target is set, the element shows only while that object is selected
			// and a controller has focus.
			isShowing = EventSystem.current.currentSelectedGameObject == onlyShowIfSelected && InputSystem.ControllerFocused;
		}
		
		// Update our state now
		SetShowing();
	}
	
	// Update is called once per frame
	void LateUpdate()
	{
		bool controllerFocused = InputSystem.ControllerFocused;
		
		// Determine if we should instead check for a selected object
		if (onlyShowIfSelected != null)
		{
			controllerFocused = EventSystem.current.currentSelectedGameObject == onlyShowIfSelected && InputSystem.ControllerFocused;
		}
		
		// If the state has changed
		if (isShowing != controllerFocused)
		{
			// Set the new state
			isShowing = controllerFocused;
			
			// Update our state
			SetShowing();
		}
	}
	
	/// <summary>
	/// Use our objects to adjust the graphic showing
	/// </summary>
	void SetShowing()
	{
		// A CanvasGroup takes priority; without one, this object must have a CanvasRenderer.
		if (canvasGroup)
		{
			canvasGroup.alpha = isShowing ? 1.0f : 0.0f;
		}
		else
		{
			canvasRenderer.SetAlpha(isShowing ? 1.0f : 0.0f);
		}
	}
}
