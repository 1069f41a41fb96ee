/*
 * A physical button that animates between an unpressed and a pressed pose, swaps materials, labels
 * itself and runs a WorldButtonAction on the same object. PressButton flips the state and restarts
 * the animation. LateUpdate advances the animation and, when it ends, runs the action's press or
 * unpress hook. Press state can be mirrored to other peers with a one-byte message handled by
 * ButtonPressOnOther.
 */
using UnityEngine;
using TNet;

public class WorldButton : MonoBehaviour {

	/***	VARIABLES	***/
	//	Highlight stuff
	public bool autoSetHighlightRenderer;
	public Renderer[] renderersToHighlight;
	public Renderer[] buttonRenderers;
	public Material[] buttonOffMaterials;
	public Material[] buttonOnMaterials;
	public bool simpleScaledHighlight = true;

	public bool attemptTranslation = false;
	public string label = "Label";
	public string interactUIText = "";
	public string interactUIDescription = "";

	//	Button press change 
	public Transform button;
	public bool pressed = false;
	public bool canUnpress = true;
    [System.NonSerialized]
    public bool tempCantUse = false;
	public bool stayPressed = false;
	public float pressChangeSpeed = 2.0f;
	/// <summary>
	/// Animation progress from 0 to 1; a value of 1 means idle, so a fresh button does not animate.
	/// </summary>
	protected float pressChangeT = 1.0f;

	public Vector3 pressedPositionOffset;
	public Vector3 pressedRotationOffset;

	protected Vector3 localPositionUnpressed;
	protected Quaternion localRotationUnpressed;
	protected Vector3 localPositionPressed;
	protected Quaternion localRotationPressed;
	protected WorldButtonAction buttonAction;

	//	Network
	public bool syncButtonPresses = false;
	public bool destroyOnOthersWhenPressed = false;
	protected TNObject tnObject;
	[System.NonSerialized]
	public bool dontSync = false;

	
	
	/***	METHODS	***/
	protected virtual void OnEnable() {
		tnObject = GetComponent<TNObject>();
		buttonAction = GetComponent<WorldButtonAction>();
		// Init runs before pressed is read below, so an action can set the starting state.
		if(buttonAction) buttonAction.Init(this);
		
		if(button == null) {
			button = transform;
		}
		localPositionUnpressed = button.localPosition;
		// Both poses are fixed at enable time from the button's current local transform plus the
		// offsets.
		localPositionPressed = localPositionUnpressed + pressedPositionOffset;
		localRotationUnpressed = button.localRotation;
		localRotationPressed = localRotationUnpressed * Quaternion.Euler(pressedRotationOffset);

		if(autoSetHighlightRenderer)
			renderersToHighlight = new Renderer[] { GetComponent<Renderer>() };

		SetButtonMaterials(pressed);

		// A button enabled as pressed runs its press action and snaps to the pressed pose at once;
		// otherwise the unpress action runs.
		if(pressed) {
			DoPressAction();
			button.localPosition = localPositionPressed;
			button.localRotation = localRotationPressed;
		} else {
			DoUnpressAction();
		}

        TMPro.TextMeshPro[] labels = GetComponentsInChildren<TMPro.TextMeshPro>();
		for(int i = 0; i < labels.Length; i++) {
            if(attemptTranslation) {
                labels[i].text = LocalisationManager.Translate(label);
            } else {
                labels[i].text = label;
            }
            labels[i].enableCulling = true;
        }
	}

	public virtual void CheckText() {
		if(buttonAction) buttonAction.CheckText();
	}
	
	public virtual void PressButton() {
        // A press is always allowed when the button is up; releasing needs canUnpress and no
        // tempCantUse.
        if((canUnpress && !tempCantUse) || !pressed) {
            pressed = !pressed;
		
            SetButtonMaterials(pressed);
		
            pressChangeT = 0;
            if(NetworkManager.IsMultiplayer) {
                if(syncButtonPresses) {
                    // Message byte: 1 means pressed, 0 means released, and 2 tells others to
                    // destroy their copy; syncButtonPresses wins when both flags are set.
                    NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_SyncButtonPress, new object[] { (pressed ? (byte)1 : (byte)0) });
                } else if(destroyOnOthersWhenPressed) {
                    NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_SyncButtonPress, new object[] { (byte)2 });
                }
            }
        }
	}

	protected virtual void LateUpdate() {
		if (pressChangeT < 1.0f)
        {
			// With pressChangeSpeed 2, the move takes 0.5 s.
			pressChangeT += Time.deltaTime * pressChangeSpeed;
			if (pressChangeT >= 1.0f) {
				pressChangeT = 1f;

				if (pressed) {

					// An action returning false cancels the press: pressed is cleared and the
					// method returns before the pose snap, the auto release and the collider
					// removal.
					if (DoPressAction() == false) {
						pressed = false;
						return;
					}
					button.localPosition = localPositionPressed;
					button.localRotation = localRotationPressed;
					// Non-sticky buttons release themselves once the press action has run, which
					// starts the return animation.
					if (!stayPressed) {
						PressButton();
					}

					// A button that cannot be released loses its collider after its first press,
					// so it cannot be hit again.
					if (!canUnpress) {
						if (base.GetComponent<Collider>()) {
							Destroy(base.GetComponent<Collider>());
						}
					}
				} else {
					button.localPosition = localPositionUnpressed;
					button.localRotation = localRotationUnpressed;
					DoUnpressAction();
				}
			} else {
				if (pressed) {
					button.localPosition = Vector3.Lerp(localPositionUnpressed, localPositionPressed,
						pressChangeT);
					button.localRotation = Quaternion.Slerp(localRotationUnpressed, localRotationPressed,
						pressChangeT);
				} else {
					button.localPosition = Vector3.Lerp(localPositionPressed, localPositionUnpressed,
						pressChangeT);
					button.localRotation = Quaternion.Slerp(localRotationPressed, localRotationUnpressed,
						pressChangeT);
				}
			}
		}
	}
	
	protected virtual void SetButtonMaterials(bool buttonOn) {
		for(int i = 0, c = buttonRenderers.Length; i < c; ++i)
		{
			// Each renderer gets the whole material array.
			buttonRenderers[i].sharedMaterials = buttonOn ? buttonOnMaterials : buttonOffMaterials;
		}
	}
	
	protected virtual bool DoPressAction() {
		// Without an action, a press always succeeds.
		return buttonAction ? buttonAction.DoPressAction() : true;
	}
	
	protected virtual void DoUnpressAction() {
		if(buttonAction) buttonAction.DoUnpressAction();
	}

	[RFC(PTTRNet.RFC_SyncButtonPress)]
	public void ButtonPressOnOther(byte wasPressed) {
		// dontSync is raised while a remote change is applied. This method sets state directly and
		// does not call PressButton, so nothing is sent back.
		dontSync = true;
		if(wasPressed == 2) {// Destroy the button because the action was to destroy it
			Destroy(gameObject);
		} else if(wasPressed == 1) {
			// Remote changes only start the animation; the action runs later in LateUpdate on this
			// peer.
			if(pressed == false) {
				pressed = true;
	
				SetButtonMaterials(pressed);
	
				pressChangeT = 0;
			}
		} else {
			// A remote release is ignored unless this button may be released.
			if(pressed && canUnpress) {
				pressed = false;
			
				SetButtonMaterials(pressed);
			
				pressChangeT = 0;
			}
		}
		dontSync = false;
	}
}
