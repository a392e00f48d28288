// Stand-in for the Flash display-list renderer (uniSWF): movie clips and library symbols.
// A library symbol is built from placeholder art `<resources root>/swf/<domain>.json`:
// {"symbol": {"child": "text", "clip": {"grandchild": "text"}}}, a string making a TextField
// and an object a nested clip, both named by their key. Frames are not played.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using pumpkin.display;
using pumpkin.text;

namespace pumpkin.swf
{
	public class MovieClipPlayer : DisplayObjectContainer
	{
		private int frames = 1;

		public UnityEngine.Rect clipRect;

		public int totalFrames
		{
			get { return frames; }
			set { frames = value < 1 ? 1 : value; }
		}

		public void gotoAndPlay(int frame)
		{
		}

		public void gotoAndStop(int frame)
		{
		}
	}
}

namespace pumpkin.display
{
	public class MovieClip : pumpkin.swf.MovieClipPlayer
	{
		/* frames of every placeholder clip */
		private const int PLACEHOLDER_FRAMES = 120;

		/* parsed library files by path */
		private static Dictionary<string, JsonElement> libraries = new Dictionary<string, JsonElement>();

		public MovieClip()
		{
		}

		/* the library symbol, or an empty clip when the library or the symbol is missing */
		public MovieClip(string domain, string symbol)
		{
			name = symbol;
			JsonElement art;
			if (findSymbol(domain, symbol, out art))
			{
				build(this, art);
			}
		}

		public static bool hasSymbol(string domain, string symbol)
		{
			JsonElement art;
			return findSymbol(domain, symbol, out art);
		}

		private static bool findSymbol(string domain, string symbol, out JsonElement art)
		{
			art = default(JsonElement);
			JsonElement library;
			if (symbol == null || !loadLibrary(domain, out library) || library.ValueKind != JsonValueKind.Object)
			{
				return false;
			}
			return library.TryGetProperty(symbol, out art);
		}

		private static bool loadLibrary(string domain, out JsonElement library)
		{
			string path = Path.Combine(UnityEngine.Resources.root, "swf", domain + ".json");
			if (libraries.TryGetValue(path, out library))
			{
				return true;
			}
			if (!File.Exists(path))
			{
				return false;
			}
			using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path)))
			{
				library = doc.RootElement.Clone();
			}
			libraries[path] = library;
			return true;
		}

		/* a placeholder clip: its named children, nested clips built the same way */
		private static void build(MovieClip clip, JsonElement art)
		{
			clip.totalFrames = PLACEHOLDER_FRAMES;
			if (art.ValueKind != JsonValueKind.Object)
			{
				return;
			}
			foreach (JsonProperty p in art.EnumerateObject())
			{
				if (p.Value.ValueKind == JsonValueKind.String)
				{
					TextField field = new TextField();
					field.name = p.Name;
					clip.addChild(field);
				}
				else if (p.Value.ValueKind == JsonValueKind.Object)
				{
					MovieClip child = new MovieClip();
					child.name = p.Name;
					build(child, p.Value);
					clip.addChild(child);
				}
			}
		}
	}
}

namespace pumpkin
{
	public static class UniSWF
	{
		/* the direct child with the name, null when there is none or no container */
		public static DisplayObject getChildByName(DisplayObjectContainer container, string name)
		{
			return container == null ? null : container.getChildByName(name);
		}
	}
}
