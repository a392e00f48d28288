// Stand-in for the Unity engine: resources, textures, sprites, meshes, renderers and audio.
// Resources are read from a folder the host sets; a sprite sheet is a placeholder
// `<path>.json`: {"width": W, "height": H, "sprites": {"name": [x, y, w, h]}}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public class Texture : Object
	{
		public int width;
		public int height;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}

	public class TextAsset : Object
	{
		public string text;

		public TextAsset(string text)
		{
			this.text = text;
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture;
		public Rect rect;
		public Bounds bounds;

		/* 100 pixels a unit; the pivot is given as a fraction of the rect */
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			Sprite s = new Sprite();
			s.texture = texture;
			s.rect = rect;
			Vector3 size = new Vector3(rect.width / 100f, rect.height / 100f, 0);
			s.bounds = new Bounds(new Vector3((0.5f - pivot.x) * size.x, (0.5f - pivot.y) * size.y, 0), size);
			return s;
		}
	}

	public class Shader : Object
	{
		public static Shader Find(string name)
		{
			Shader s = new Shader();
			s.name = name;
			return s;
		}
	}

	public class Material : Object
	{
		public Texture mainTexture;
		public Shader shader;
	}

	public class Mesh : Object
	{
		public Vector3[] vertices;
		public Vector2[] uv;
		public int[] triangles;
		public Vector3[] normals;

		public void RecalculateNormals()
		{
			normals = new Vector3[vertices == null ? 0 : vertices.Length];
			for (int i = 0; i < normals.Length; i++)
			{
				normals[i] = new Vector3(0, 0, -1);
			}
		}
	}

	public class Renderer : Component
	{
		public bool castShadows = true;
		public bool receiveShadows = true;
		public Material[] sharedMaterials = new Material[] { new Material() };
		private Material instance;

		/* reading it makes the object's own copy, as the engine does */
		public Material material
		{
			get
			{
				if (instance == null)
				{
					instance = new Material();
					instance.mainTexture = sharedMaterials[0].mainTexture;
					instance.shader = sharedMaterials[0].shader;
				}
				return instance;
			}
			set { instance = value; }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
	}

	public class MeshFilter : Component
	{
		public Mesh mesh;
	}

	public class AudioClip : Object
	{
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool mute;

		public void Play()
		{
		}
	}

	public static class Resources
	{
		/* the folder the host loads resources from */
		public static string root = "Resources";

		private static string[] textEndings = { "", ".txt", ".csv", ".json", ".xml", ".bytes" };

		/* a TextAsset for any text file at the path, null for what is missing */
		public static Object Load(string path)
		{
			foreach (string ending in textEndings)
			{
				string file = Path.Combine(root, path + ending);
				if (File.Exists(file))
				{
					TextAsset asset = new TextAsset(File.ReadAllText(file));
					asset.name = Path.GetFileNameWithoutExtension(path);
					return asset;
				}
			}
			return null;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			List<T> list = new List<T>();
			string file = Path.Combine(root, path + ".json");
			if (typeof(T) == typeof(Sprite) && File.Exists(file))
			{
				using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file)))
				{
					JsonElement sheet = doc.RootElement;
					Texture2D texture = new Texture2D(sheet.GetProperty("width").GetInt32(), sheet.GetProperty("height").GetInt32());
					texture.name = path;
					foreach (JsonProperty p in sheet.GetProperty("sprites").EnumerateObject())
					{
						float[] r = new float[4];
						for (int i = 0; i < 4; i++)
						{
							r[i] = p.Value[i].GetSingle();
						}
						Sprite s = Sprite.Create(texture, new Rect(r[0], r[1], r[2], r[3]), new Vector2(0.5f, 0.5f));
						s.name = p.Name;
						list.Add(s as T);
					}
				}
			}
			return list.ToArray();
		}
	}
}
