// Stand-in for the UI library's (NGUI) panel: keeps the alpha the game sets, clamped to 0..1 as the library
// does; draws nothing.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    float mAlpha = 1f;
    public float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
}
