/*
 * Keeps the vertical field of view of every camera on this object and its children in step with
 * the VerticalFOV setting. It applies the stored value on enable and each later change until
 * disabled.
 */
using UnityEngine;
using Beebyte.Obfuscator;

public class CameraFOV : MonoBehaviour {

	private Camera[] cameras;
	private int numCameras;

	private void OnEnable() {
		// The camera list is gathered only here, so cameras added later are not affected until the
		// next enable.
		cameras = GetComponentsInChildren<Camera>();
		numCameras = cameras.Length;
		SettingsManager.RegisterHandler(SettingsManager.SettingKeys.VerticalFOV, VerticalFOVChanged);
	    // Applies the stored value right away so the cameras match before any change arrives; the
	    // old value passed here is ignored.
	    VerticalFOVChanged(SettingsManager.SettingKeys.VerticalFOV, 0f, SettingsManager.GetFloat(SettingsManager.SettingKeys.VerticalFOV));
	}

	private void OnDisable() {
		SettingsManager.DeregisterHandler(SettingsManager.SettingKeys.VerticalFOV, VerticalFOVChanged);
	}

	[SkipRenameAttribute]
	public void VerticalFOVChanged(SettingsManager.SettingKeys settingName, object oldValue, object newValue) {
		for(int i = 0; i < numCameras; ++i) {
			// newValue is unboxed straight to float, so the setting must deliver a boxed float.
			cameras[i].fieldOfView = (float)newValue;
		}
	}
}
