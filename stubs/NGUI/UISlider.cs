// Stand-in for the UI library's (NGUI) slider: a value from 0 to 1, snapped to numberOfSteps when that is above 1.
// A change of value sends OnSliderChange (with the value) to eventReceiver, or to its own object when that is unset.
using UnityEngine;

public class UISlider : MonoBehaviour
{
    /// <summary>Set by the scene: the object whose scripts hear OnSliderChange (e.g. the paint panel).</summary>
    public GameObject eventReceiver;
    public int numberOfSteps;
    float mrValue = 1f;

    public float sliderValue
    {
        get { return mrValue; }
        set
        {
            float lrValue = Mathf.Clamp01(value);
            // Each step is 1/numberOfSteps of the range: 64 steps give 0.125 on the light's 0..8 intensity.
            if (numberOfSteps > 1) lrValue = (float)System.Math.Round(lrValue * numberOfSteps) / numberOfSteps;
            if (lrValue == mrValue) return;
            mrValue = lrValue;
            (eventReceiver != null ? eventReceiver : gameObject).SendMessage("OnSliderChange", mrValue, SendMessageOptions.DontRequireReceiver);
        }
    }
}
