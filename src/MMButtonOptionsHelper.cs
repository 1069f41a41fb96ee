/*
 * Per-button settings read by MMButtonOptions: the transform to tilt, its axis, angles and button
 * type.
 */
using UnityEngine;

public class MMButtonOptionsHelper : MonoBehaviour
{
    public Transform optionsButton;
    public Vector3 rotationAxis = Vector3.forward;
    public float[] rotationOptions = new float[] {
        -40, -20, 20, 40
    };

	[System.NonSerialized]
    public Quaternion normalRotation;
    public MMButtonOptions.ButtonType buttonType;
}
