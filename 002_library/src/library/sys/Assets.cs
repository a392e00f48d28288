using System;
using System.Collections.Generic;
using pumpkin.display;
using UnityEngine;

namespace library.sys
{
	/// <summary>
	/// Loads the game's resources: CSV tables, sprites and the symbols of the Flash libraries.
	/// </summary>
	public class Assets
	{
		private static Assets instance;

		private Sprite defaultSprite;

		public static Assets getInstance()
		{
			if (instance == null)
			{
				instance = new Assets();
			}
			return instance;
		}

		/* rows of <domain>/<name>, keyed by the header line (or by column number), null when missing */
		public List<Dictionary<string, object>> getCSVVector(string name, string domain, bool header)
		{
			TextAsset asset = Resources.Load(domain + "/" + name) as TextAsset;
			if (asset == null)
			{
				return null;
			}
			List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
			string[] lines = asset.text.Replace("\r", "").Split('\n');
			string[] keys = null;
			foreach (string line in lines)
			{
				if (line.Trim().Length == 0)
				{
					continue;
				}
				string[] values = line.Split(',');
				if (header && keys == null)
				{
					keys = values;
					continue;
				}
				Dictionary<string, object> row = new Dictionary<string, object>();
				for (int i = 0; i < values.Length; i++)
				{
					row[keys != null && i < keys.Length ? keys[i].Trim() : "" + i] = values[i].Trim();
				}
				rows.Add(row);
			}
			return rows;
		}

		public string getPath(string domain)
		{
			return "swf/" + domain;
		}

		/* a blank sprite for what is missing */
		public Sprite getDefaultSprite()
		{
			if (defaultSprite == null)
			{
				defaultSprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
				defaultSprite.name = "default";
			}
			return defaultSprite;
		}

		public bool hasMovieclip(string name, string domain)
		{
			return MovieClip.hasSymbol(domain, name);
		}

		/* a new clip each call; an empty clip named after the symbol when the library lacks it */
		public MovieClip getLibraryMc(string name, string domain)
		{
			return new MovieClip(domain, name);
		}
	}
}
