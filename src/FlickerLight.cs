using UnityEngine;

public class FlickerLight : MonoBehaviour {

	public float MinLight = 0;
	public float MaxLight = 0;

	// Update is called once per frame
	void Update () {
		
		// Picks a new random intensity every frame. With both bounds at zero the light stays dark.
		light.intensity = Random.Range (MinLight,MaxLight);
	}
}
