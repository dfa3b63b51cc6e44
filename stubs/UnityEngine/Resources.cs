// Stand-in for UnityEngine.Resources and the asset types: text assets from Resources/<path>.txt|.xml|.csv,
// prefabs from Resources/<path>.prefab (read by StandIn.PrefabReader), and art (sprites, sounds,
// materials, textures) as blank placeholder objects; a missing text or prefab path gives null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public string text { get; }
		/// <summary>
		/// The text is re-encoded as UTF-8, whereas Unity returns the file's raw bytes.
		/// </summary>
		public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(text);
		public TextAsset(string text) { this.text = text; }
	}

	public class Sprite : Object
	{
		public Texture2D texture;
		public Rect rect = new Rect(0, 0, 100, 100);
		public Bounds bounds = new Bounds(Vector3.zero, Vector3.one);
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, name = texture?.name ?? "" };
	}

	public class Texture : Object
	{
		public int width = 1, height = 1;
		public virtual IntPtr GetNativeTexturePtr() => new IntPtr(GetInstanceID());
	}
	public enum TextureFormat { RGBA32, RGB24, ARGB32 }
	public enum TextureWrapMode { Repeat, Clamp }
	public class Texture2D : Texture
	{
		public TextureWrapMode wrapMode;
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
		public int GetNativeTextureID() => GetInstanceID();
		public void Apply() { }
	}
	public class AudioClip : Object { public float length = 1f; }
	/// <summary>
	/// A new shader is made for any name, whereas Unity returns null when no shader has that name.
	/// </summary>
	public class Shader : Object { public static Shader Find(string name) => new Shader { name = name }; }
	public class Material : Object
	{
		public Color color = Color.white;
		public Shader shader;
		public Vector2 mainTextureOffset;
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { color = source.color; shader = source.shader; }
		/// <summary>
		/// The property name is ignored and the main color is always set, whereas Unity sets the
		/// named property.
		/// </summary>
		public void SetColor(string name, Color c) { color = c; }
		public void SetFloat(string name, float v) { }
	}

	public static class Resources
	{
		static readonly string[] s_TextExtensions = { ".txt", ".xml", ".csv", ".json", ".bytes" };
		static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		/// <summary>The Resources folder beside the running program.</summary>
		public static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
		public static Object Load(string path, Type type)
		{
			string file = Path.Combine(Root, path);
			if ((type == typeof(Object) || type == typeof(GameObject)) && File.Exists(file + ".prefab"))
				return Prefab(path);
			if (type == typeof(Object) || type == typeof(TextAsset))
			{
				string text = s_TextExtensions.Select(e => file + e).FirstOrDefault(File.Exists);
				if (text != null) return new TextAsset(File.ReadAllText(text)) { name = Path.GetFileName(path) };
				return null;
			}
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
				return null;
			// Art is not shipped: a blank placeholder of the type asked for.
			var asset = (Object)Activator.CreateInstance(type, true);
			asset.name = Path.GetFileName(path);
			return asset;
		}

		public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
		public static Object[] LoadAll(string path, Type type)
		{
			string dir = Path.Combine(Root, path);
			if (!Directory.Exists(dir)) return new Object[0];
			return Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal)
				.Select(f => Load(Path.Combine(path, Path.GetFileNameWithoutExtension(f)), type))
				.Where(o => o != null).Distinct().ToArray();
		}

		static GameObject Prefab(string path)
		{
			if (s_Cache.TryGetValue(path, out Object cached)) return (GameObject)cached;
			return PrefabReader.Read(Path.Combine(Root, path + ".prefab"), root => s_Cache[path] = root);
		}

		internal static void Reset() => s_Cache.Clear();
	}
}
