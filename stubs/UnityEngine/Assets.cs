// Stand-in for Unity's asset classes (headless engine): TextAsset, Texture/Texture2D/RenderTexture, Sprite, Shader, Material, ScriptableObject.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine.Headless;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] mBytes;
		public TextAsset() : this("") { }
		public TextAsset(string text) { mBytes = Encoding.UTF8.GetBytes(text ?? ""); }
		internal TextAsset(byte[] bytes) { mBytes = bytes; }
		public byte[] bytes { get { return mBytes; } }
		public string text { get { return new UTF8Encoding(false).GetString(mBytes).TrimStart('\uFEFF'); } }
		public override string ToString() { return text; }
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	/// <summary>Pixels kept in memory; nothing is drawn, so ReadPixels reads a clear screen.</summary>
	public class Texture2D : Texture
	{
		Color[] mPixels;
		public Texture2D() : this(1, 1) { }
		public Texture2D(int width, int height) { Resize(width, height); }
		void Resize(int w, int h) { this.width = w; this.height = h; mPixels = new Color[Math.Max(0, w * h)]; }

		public Color[] GetPixels() { return (Color[])mPixels.Clone(); }
		public void SetPixels(Color[] colors) { Array.Copy(colors, mPixels, Math.Min(colors.Length, mPixels.Length)); }
		public Color GetPixel(int x, int y) { return mPixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)]; }
		public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) mPixels[y * width + x] = color; }
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++) SetPixel(destX + x, destY + y, Color.clear);
		}
		public void Apply() { }
		/// <summary>Takes the size from a PNG header; the pixels stay blank.</summary>
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
			Resize(BigEndian(data, 16), BigEndian(data, 20));
			return true;
		}
		static int BigEndian(byte[] d, int i) { return d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3]; }
		internal override Object CloneAsset() { var c = (Texture2D)base.CloneAsset(); c.mPixels = (Color[])mPixels.Clone(); return c; }
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }
		public int depth { get; set; }
		internal RenderTexture() { }
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; } = 100f;
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
		}
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> sShaders = new Dictionary<string, Shader>();
		/// <summary>Every shader name resolves to a blank placeholder (one per name).</summary>
		public static Shader Find(string name)
		{
			lock (sShaders)
			{
				if (!sShaders.TryGetValue(name, out Shader s) || !s) sShaders[name] = s = new Shader { name = name };
				return s;
			}
		}
	}

	/// <summary>Holds the properties set on it; HasProperty answers for those.</summary>
	public class Material : Object
	{
		Dictionary<string, object> mProps = new Dictionary<string, object>();
		internal Material() { }
		public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
		public Material(Material source)
		{
			shader = source.shader; name = source.name;
			mProps = new Dictionary<string, object>(source.mProps);
		}
		public Shader shader { get; set; }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Color color { get { return mProps.TryGetValue("_Color", out object c) ? (Color)c : Color.white; } set { mProps["_Color"] = value; } }
		public bool HasProperty(string name) { return mProps.ContainsKey(name); }
		public void SetInt(string name, int value) { mProps[name] = value; }
		public int GetInt(string name) { return mProps.TryGetValue(name, out object v) ? Convert.ToInt32(v) : 0; }
		public void SetFloat(string name, float value) { mProps[name] = value; }
		public float GetFloat(string name) { return mProps.TryGetValue(name, out object v) ? Convert.ToSingle(v) : 0f; }
		public void SetVector(string name, Vector4 value) { mProps[name] = value; }
		public Vector4 GetVector(string name) { return mProps.TryGetValue(name, out object v) ? (Vector4)v : Vector4.zero; }
		public void SetColor(string name, Color value) { mProps[name] = value; }
		public void SetTexture(string name, Texture value) { mProps[name] = value; }
		public Texture GetTexture(string name) { return mProps.TryGetValue(name, out object v) ? v as Texture : null; }
		internal override Object CloneAsset() { return new Material(this); }
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Serialized.New(type);
			Messages.Call(so, Messages.Find(type, "Awake", 0), null);
			Messages.Call(so, Messages.Find(type, "OnEnable", 0), null);
			return so;
		}
	}
}
