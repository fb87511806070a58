// Stands in for UnityEngine.Material and UnityEngine.Font (materials keep the properties set on them).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();

        Material() { }

        internal Material(string name) { this.name = name; }

        public Material(Material source)
        {
            name = source.name;
            mainTexture = source.mainTexture;
            m_Props = new Dictionary<string, object>(source.m_Props);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get; set; }

        public void SetColor(string name, Color value) { m_Props[name] = value; }
        public void SetFloat(string name, float value) { m_Props[name] = value; }
        public Color GetColor(string name) => m_Props.TryGetValue(name, out var v) && v is Color c ? c : Color.white;
    }

    public class Font : Object
    {
        public Material material { get; set; } = new Material("Font Material") { mainTexture = new Texture2D(1, 1) };
    }
}
