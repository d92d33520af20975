// Stand-in for Unity's asset classes (headless engine): TextAsset, Texture/Texture2D/RenderTexture, Sprite, Shader, Material, ScriptableObject.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Headless;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] mBytes;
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
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = Math.Max(0, destY); y < Math.Min(height, destY + (int)source.height); y++)
				for (int x = Math.Max(0, destX); x < Math.Min(width, destX + (int)source.width); x++) mPixels[y * width + x] = Color.clear;
		}
		/// <summary>
		/// Nothing is uploaded here, whereas Unity's Apply sends the pixels to the GPU.
		/// </summary>
		public void Apply() { }
		/// <summary>Takes the size from a PNG header; the pixels stay blank.</summary>
		public bool LoadImage(byte[] data)
		{
			// JPEG data, which Unity also decodes, returns false here.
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
		internal RenderTexture() { }
		/// <summary>
		/// The depth argument is ignored.
		/// </summary>
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
	}

	public class Sprite : Object
	{
		/// <summary>A sprite named after its texture (nothing is drawn).</summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			return new Sprite { name = texture != null ? texture.name : "" };
		}
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> sShaders = new Dictionary<string, Shader>();
		/// <summary>Every shader name resolves to a blank placeholder (one per name).</summary>
		public static Shader Find(string name)
		{
			// Unity returns null for a name no shader has; this stub instead makes a placeholder
			// and reuses it until it is destroyed.
			if (!sShaders.TryGetValue(name, out Shader s) || !s) sShaders[name] = s = new Shader { name = name };
			return s;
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
		public Texture mainTexture { get { return mProps.TryGetValue("_MainTex", out object v) ? v as Texture : null; } set { mProps["_MainTex"] = value; } }
		public bool HasProperty(string name) { return mProps.ContainsKey(name); }
		public void SetInt(string name, int value) { mProps[name] = value; }
		public void SetVector(string name, Vector4 value) { mProps[name] = value; }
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
