// Stand-in for the UI library's (NGUI) text widget: keeps the text and colour the game sets; draws nothing.
using UnityEngine;

public class UILabel : MonoBehaviour
{
    public string text = "";
    public Color color = Color.white;
}
