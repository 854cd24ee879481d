/*
 * Animates a UILabel one step per frame toward PersistentSettings.TargetFrameRate, starting from
 * zero on enable, and shows "--" while AutoBalanceFrameRate is off.
 */
using UnityEngine;

public class TargetFramerateLabel : MonoBehaviour {

    int VisibleFPS;

    void OnEnable() {
        VisibleFPS = 0;
    }

    void Update () {

        if (VisibleFPS < PersistentSettings.TargetFrameRate) {
            VisibleFPS++;
            gameObject.GetComponent<UILabel>().text = VisibleFPS.ToString();
        }

        if (VisibleFPS > PersistentSettings.TargetFrameRate) {
            VisibleFPS--;
            gameObject.GetComponent<UILabel>().text = VisibleFPS.ToString();
        }

        // Checked last so it overrides this frame's number and holds the count at zero.
        if (!PersistentSettings.AutoBalanceFrameRate) {
            VisibleFPS = 0;
            gameObject.GetComponent<UILabel>().text = "--";
        }

	}

}
