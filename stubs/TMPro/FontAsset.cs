// Stand-in for TextMesh Pro's TMP_FontAsset: a named font whose atlasTexture is the first of its
// atlas textures (null without an atlas array; an empty array throws as the real asset does).
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
        public Texture2D[] atlasTextures;

        public Texture2D atlasTexture => atlasTextures == null ? null : atlasTextures[0];
    }
}
