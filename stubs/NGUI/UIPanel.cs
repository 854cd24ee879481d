// Stand-in for the UI library's (NGUI) panel: keeps the alpha the game sets (not clamped); draws nothing.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    public float alpha = 1f;
}
