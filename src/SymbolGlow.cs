/*
 * Fades this renderer's emission from black up to its material's original emission colour as the
 * level's killsP fraction rises from 0 to 1.
 */
using UnityEngine;

public class SymbolGlow : MonoBehaviour {

	private Material instanceMat;
	private Color fullColour;
	private Color black;
	private const string StringEmission = "_EmissionColor";

	private float previousKills = -1;
	
	void Awake () {
		Renderer r = GetComponent<Renderer>();
		// Copies the shared material so only this renderer's glow changes; OnDestroy destroys the
		// copy.
		instanceMat = new Material(r.sharedMaterial);
		r.sharedMaterial = instanceMat;
		fullColour = instanceMat.GetColor(StringEmission);
		black = Color.black;
	}

	void OnDestroy() {
		if(instanceMat) {
			DestroyImmediate(instanceMat);
			instanceMat = null;
		}
	}
		
	void Update () {
		float kills = LevelProgression.Instance.killsP;
        if(float.IsNaN(kills)) {
            kills = 0;
        }

		// previousKills starts at -1, so the first frame always writes; after that the colour is
		// set only when the value changes. For example, killsP 0.25 gives a quarter of the full
		// emission.
		if(kills != previousKills) {
            if(kills < 0) {
                kills = 0;
            } else if(kills > 1) {
                kills = 1;
            }
			previousKills = kills;
			instanceMat.SetColor(StringEmission, Color.Lerp(black, fullColour, kills));
		}
	}
}
