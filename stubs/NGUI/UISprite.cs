// Stand-in for the UI library's (NGUI) sprite widget: keeps the sprite name, atlas, colour, depth and fill the
// game sets (the fill clamped to 0..1 as the library does), and finds its sprite in the atlas; draws nothing.
using UnityEngine;

public class UISprite : MonoBehaviour
{
    public UIAtlas atlas;
    public string spriteName;
    public Color color = Color.white;
    public int depth;
    float mFillAmount = 1f;
    public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }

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
