using UnityEngine;

namespace library.render
{
	/// <summary>
	/// A sprite downloaded from a url: SpriteImage is null until the image has arrived.
	/// </summary>
	public class ExternalSprite : MonoBehaviour
	{
		public int Width;
		public int Height;

		private string url;
		private WWW www;
		private Sprite sprite;

		public string URL
		{
			get { return url; }
			set
			{
				url = value;
				sprite = null;
				www = new WWW(url);
			}
		}

		public Sprite SpriteImage
		{
			get
			{
				if (sprite == null && www != null && www.isDone && www.error == null)
				{
					Texture2D texture = www.texture;
					sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
					sprite.name = url;
					www = null;
				}
				return sprite;
			}
		}
	}
}
