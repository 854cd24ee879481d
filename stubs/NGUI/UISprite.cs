// Stand-in for the UI library's (NGUI) sprite widget: keeps the sprite name, atlas, colour, depth and fill the
// game sets, and finds its sprite in the atlas; draws nothing.
using UnityEngine;

public class UISprite : MonoBehaviour
{
    public UIAtlas atlas;
    public string spriteName;
    public Color color = Color.white;
    public int depth;
    public float fillAmount = 1f;

    /// <summary>The colour's alpha; not clamped.</summary>
    public float alpha { get { return color.a; } set { color.a = value; } }

    /// <summary>The atlas entry named spriteName; null when there is no atlas or it has no such sprite.</summary>
    public UIAtlas.Sprite GetAtlasSprite()
    {
        if (atlas == null) return null;
        foreach (UIAtlas.Sprite s in atlas.spriteList) if (s.name == spriteName) return s;
        return null;
    }
}
