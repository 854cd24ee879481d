/*
 * Draws the Info text as a GUI box above this object's screen position. It does so on each OnGUI
 * call and skips drawing when there is no text or camera, or when the object is behind the camera.
 */
using UnityEngine;

public class TrackInfoRenderer: MonoBehaviour { public string Info = string.Empty;
    private float lrNameScale = 4.0f;

    public void OnGUI() {
        if(Info == string.Empty) {
            return;
        }

        // no view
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
        cc.y = UnityEngine.Camera.current.GetScreenHeight() - cc.y;

        string Text = Info;
        float lrWidth = Text.Length;
        lrWidth *= lrNameScale;
        // Width scales at 8 pixels per character, centred horizontally and 24 pixels high, sitting
        // just above the projected point.
        GUI.Box(new Rect(cc.x - lrWidth,cc.y - 24.0f,lrWidth*2,24),Text);
    }
}
