// Stand-in for the engine's assets: ScriptableObject, TextAsset (read by Resources.Load from the
// Resources/ folder beside the game's assembly), and blank placeholders for sprites, textures,
// materials, meshes and shaders.
using System;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T so = (T)Activator.CreateInstance(typeof(T), true);
            so.name = typeof(T).Name;
            InitSerializedFields(so, 0);
            EngineHost.Send(so, "Awake");
            EngineHost.Send(so, "OnEnable");
            return so;
        }
        internal Object CloneAsset()
        {
            var copy = (ScriptableObject)MemberwiseClone();
            return copy;
        }
    }

    public class TextAsset : Object
    {
        readonly string content;
        public TextAsset() : this("") { }
        public TextAsset(string text) { content = text; }
        public string text => content;
        /// <summary>
        /// The bytes are the text re-encoded as UTF-8, and Load reads every file, .bytes included,
        /// as text; content that isn't valid UTF-8 comes back changed, unlike the engine's raw file
        /// bytes.
        /// </summary>
        public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(content);
    }

    public class Texture : Object { public int width, height; }
    public class Texture2D : Texture { public Texture2D(int width, int height) { this.width = width; this.height = height; } }
    public class Sprite : Object
    {
        public Rect rect;
        public Texture2D texture;
        public float pixelsPerUnit = 100f;
        public Bounds bounds;
    }
    public class Shader : Object
    {
        /// <summary>
        /// Always returns a new shader of that name; the engine returns null for a shader it can't
        /// find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        public static void WarmupAllShaders() { }
    }
    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        public Vector2 mainTextureOffset;
        public int renderQueue = -1;
        readonly System.Collections.Generic.Dictionary<string, object> properties = new System.Collections.Generic.Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; color = source.color; properties = new System.Collections.Generic.Dictionary<string, object>(source.properties); }
        public void SetFloat(string name, float value) => properties[name] = value;
        public float GetFloat(string name) => properties.TryGetValue(name, out object v) ? (float)v : 0f;
        public void SetColor(string name, Color value) => properties[name] = value;
        public Color GetColor(string name) => properties.TryGetValue(name, out object v) ? (Color)v : default;
        public void SetInt(string name, int value) => properties[name] = value;
        public int GetInt(string name) => properties.TryGetValue(name, out object v) ? (int)v : 0;
        public void SetVector(string name, Vector4 value) => properties[name] = value;
        public bool HasProperty(string name) => properties.ContainsKey(name);
    }
    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Vector2[] uv = new Vector2[0];
        public void RecalculateBounds() { }
        public void RecalculateNormals() { }
        public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; }
    }

    public static class Resources
    {
        /// The Resources/ folder beside the game's assembly.
        public static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type)
        {
            string baseName = Path.Combine(Folder, path.Replace('/', Path.DirectorySeparatorChar));
            // A sprite is made for any path without reading a file, where the engine returns null
            // when nothing is there.
            if (type == typeof(Sprite)) return new Sprite { name = Path.GetFileName(path) };
            foreach (string ext in new[] { ".txt", ".json", ".bytes", ".csv", ".xml", "" })
                if (File.Exists(baseName + ext))
                    return new TextAsset(File.ReadAllText(baseName + ext)) { name = Path.GetFileName(path) };
            return null;
        }
    }
}
