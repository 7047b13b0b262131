// Stand-in for the engine's materials and renderers: a Material holds the properties its shader
// declares (textures, colours, floats, texture scale and offset); a Renderer holds its materials.
// Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly HashSet<string> declared;
        readonly Dictionary<string, object> values;

        /// <summary>Host side: a material whose shader declares these properties.</summary>
        public Material(string name, params string[] properties)
        {
            this.name = name;
            declared = new HashSet<string>(properties);
            values = new Dictionary<string, object>();
        }

        public Material(Material source)
        {
            name = source.name;
            declared = source.declared;
            values = new Dictionary<string, object>(source.values);
        }

        public bool HasProperty(string name) => declared.Contains(name);

        T Get<T>(string key, T fallback) => values.TryGetValue(key, out var v) ? (T)v : fallback;
        void Set(string key, object value) => values[key] = value;

        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public void SetTexture(string name, Texture value) => Set(name, value);
        public Color GetColor(string name) => Get(name, Color.white);
        public void SetColor(string name, Color value) => Set(name, value);
        public float GetFloat(string name) => Get(name, 0f);
        public void SetFloat(string name, float value) => Set(name, value);
        public Vector2 GetTextureScale(string name) => Get(name + " scale", Vector2.one);
        public void SetTextureScale(string name, Vector2 value) => Set(name + " scale", value);
        public Vector2 GetTextureOffset(string name) => Get(name + " offset", Vector2.zero);
        public void SetTextureOffset(string name, Vector2 value) => Set(name + " offset", value);

        /// <summary>The main texture: _BaseMap where the shader has it, else _MainTex.</summary>
        public Texture mainTexture => GetTexture(HasProperty("_BaseMap") ? "_BaseMap" : "_MainTex");
    }

    public class Renderer : Component
    {
        Material[] materials = new Material[0];

        /// <summary>A copy each way, so editing the returned array changes nothing until it is set.</summary>
        public Material[] sharedMaterials
        {
            get => (Material[])materials.Clone();
            set => materials = (Material[])value.Clone();
        }
    }

    public class MeshRenderer : Renderer { }
}
