// Stand-in for TextMesh Pro's sprite assets (TMP_Asset, TMP_SpriteAsset, TMP_Sprite) and
// TMP_TextUtilities.GetSimpleHashCode: the assets keep what the game puts in them; no text is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public abstract class TMP_Asset : ScriptableObject
    {
        public int hashCode;
        public Material material;
    }

    public class TMP_SpriteAsset : TMP_Asset
    {
        public Texture spriteSheet;
        public List<TMP_Sprite> spriteInfoList;

        // Nothing to index: no text is drawn with the sprites.
        public void UpdateLookupTables()
        {
        }
    }

    [Serializable]
    public class TMP_Sprite
    {
        public int id;
        public string name;
        public int hashCode;
        public float x;
        public float y;
        public float width;
        public float height;
        public float xOffset;
        public float yOffset;
        public float xAdvance;
        public float scale = 1f;
    }

    public static class TMP_TextUtilities
    {
        // A case-sensitive string hash (shift-add-xor over the characters).
        public static int GetSimpleHashCode(string s)
        {
            var hash = 0;
            foreach (var c in s) hash = ((hash << 5) + hash) ^ c;
            return hash;
        }
    }
}
