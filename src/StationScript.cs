/*
 * Models a station whose resources grow at 10 per second. It shows the amount above it as a screen
 * label. Emits particles when resources are taken out.
 */
using UnityEngine;

public class StationScript : MonoBehaviour {

	public ParticleSystem LoadingParticles;

	public float mrAvailableResources;
	public string Info = string.Empty;

    private float lrNameScale = 4.0f;

	// Use this for initialization
	void Start () {
	}

	// Update is called once per frame
	void Update () {

		mrAvailableResources += Time.deltaTime * 10.0f;

		// One decimal place, e.g. 12.5.
		Info = mrAvailableResources.ToString("F1");
	}

    public void xOnGUI() {
		if(Info == string.Empty) {
			return;
		}

		if(UnityEngine.Camera.current == null) {
            return;
        }


		// world position
		Vector3 wp = transform.position;

		// cam coord
		Vector3 cc = Camera.current.WorldToScreenPoint(wp);

		// behind camera
		if(cc.z < 0.0f) {
            return;
        }

		// screen
		cc.y = Camera.current.GetScreenHeight() - cc.y;

		string Text = Info;
		float lrWidth = Text.Length;
		lrWidth *= lrNameScale;
		// The box is 2 × 4 × length pixels wide, centred on x, and 24 pixels tall above the point.
		// For example, "12.5" gives a 32-pixel box starting 16 pixels left.
		GUI.Box(new Rect(cc.x - lrWidth,cc.y - 24.0f,lrWidth*2,24),Text);
	}

	public void RemoveResources(float lrAmount) {
		// The amount is not clamped, so it can stay negative after the error is logged.
		mrAvailableResources -= lrAmount;
		if(mrAvailableResources < 0.0f) {
			Debug.LogError("No! Station removed TOO MANY resources!");
        }

		LoadingParticles.Emit(60);
	}
}
