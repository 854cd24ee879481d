// Stand-in for the UI library's (NGUI) sprite atlas: a named list of sprites, filled by the scene.
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : Object
{
    public class Sprite
    {
        public string name;
    }

    public List<Sprite> spriteList = new List<Sprite>();
}
