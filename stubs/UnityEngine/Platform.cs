// Stand-in for the Unity engine: log, application, clock, input, screen, web requests,
// attributes and the Android bridge. What the host or the game sets is kept; the Android
// bridge records and prints what is called on it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static class Debug
	{
		/// <summary>
		/// This is a settable field here, which tests flip; in Unity isDebugBuild is a read-only
		/// property fixed by the build.
		/// </summary>
		public static bool isDebugBuild = true;

		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.WriteLine("Warning: " + message);
		}

		public static void LogError(object message)
		{
			Console.WriteLine("Error: " + message);
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
		Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian,
		Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian,
		Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian,
		Vietnamese, Unknown
	}

	public enum NetworkReachability
	{
		NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork
	}

	public static class Application
	{
		/// <summary>
		/// This points under the temp folder and may be reassigned; Unity's persistentDataPath is a
		/// read-only property chosen by the platform.
		/// </summary>
		public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "unity-persistent");
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
		public static SystemLanguage systemLanguage = SystemLanguage.English;
		public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

		/* set by Quit, read by the host */
		public static bool quitRequested;

		public static void Quit()
		{
			// Only the flag is set and the call returns, whereas Unity's Quit ends a built player.
			quitRequested = true;
		}
	}

	public static class Time
	{
		/* advanced by the host each frame (EngineLoop.step) */
		public static float deltaTime;
		public static float time;
		public static float realtimeSinceStartup;
	}

	public static class Input
	{
		private static HashSet<string> held = new HashSet<string>();

		/* the host holds or releases a button */
		public static void setButton(string name, bool down)
		{
			if (down)
			{
				held.Add(name);
			}
			else
			{
				held.Remove(name);
			}
		}

		public static bool GetButton(string name)
		{
			return held.Contains(name);
		}
	}

	public static class Screen
	{
		public static int width = 800;
		public static int height = 600;
		public static bool fullScreen;

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			Screen.fullScreen = fullscreen;
		}
	}

	public class Event
	{
	}

	[AttributeUsage(AttributeTargets.All)]
	public class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class RangeAttribute : Attribute
	{
		public float min;
		public float max;

		public RangeAttribute(float min, float max)
		{
			this.min = min;
			this.max = max;
		}
	}

	public class WWWForm
	{
	}

	/// <summary>
	/// A web request that runs by itself: file:// reads the file, http:// goes through HttpClient
	/// (POST when a body is given).
	/// </summary>
	public class WWW
	{
		private static HttpClient client = new HttpClient();

		private Task<byte[]> request;
		private string failure;

		public WWW(string url) : this(url, null, null)
		{
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			request = Task.Run(() => fetch(url, postData, headers));
		}

		public string url;

		private async Task<byte[]> fetch(string url, byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				Uri uri = new Uri(url);
				if (uri.IsFile)
				{
					return File.ReadAllBytes(uri.LocalPath);
				}
				HttpRequestMessage message = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri);
				if (postData != null)
				{
					message.Content = new ByteArrayContent(postData);
				}
				if (headers != null)
				{
					foreach (KeyValuePair<string, string> h in headers)
					{
						if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value) && message.Content != null)
						{
							message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
					}
				}
				HttpResponseMessage response = await client.SendAsync(message);
				byte[] body = await response.Content.ReadAsByteArrayAsync();
				if (!response.IsSuccessStatusCode)
				{
					failure = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
				return body;
			}
			catch (Exception e)
			{
				failure = e.GetBaseException().Message;
				return new byte[0];
			}
		}

		public bool isDone
		{
			get { return request.IsCompleted; }
		}

		public string error
		{
			get { return isDone ? failure : null; }
		}

		public byte[] bytes
		{
			get { return isDone ? request.Result : new byte[0]; }
		}

		public string text
		{
			get { return System.Text.Encoding.UTF8.GetString(bytes); }
		}

		/* the size comes from a PNG header; other data gives an empty texture */
		public Texture2D texture
		{
			get
			{
				byte[] b = bytes;
				if (b.Length >= 24 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
				{
					return new Texture2D(readInt(b, 16), readInt(b, 20));
				}
				return new Texture2D(0, 0);
			}
		}

		private static int readInt(byte[] b, int at)
		{
			return (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];
		}
	}

	/// <summary>
	/// The Android bridge: no Java here, so each object and call is recorded and printed.
	/// </summary>
	public class AndroidJavaObject
	{
		/* every construction and call, as "Class.method(args)" */
		public static List<string> calls = new List<string>();

		public string className;
		public object[] args;

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
			this.args = args;
			record("new " + className, args);
		}

		public void Call(string method, params object[] args)
		{
			record(className + "." + method, args);
		}

		public T GetStatic<T>(string field)
		{
			// Besides recording the call, a static of any type but AndroidJavaObject reads as its
			// default here (0, false, null), where Unity returns the Java field's value.
			record(className + "." + field, new object[0]);
			if (typeof(T) == typeof(AndroidJavaObject))
			{
				return (T)(object)new AndroidJavaObject(className + "." + field);
			}
			return default(T);
		}

		protected static void record(string what, object[] args)
		{
			string line = what + "(" + string.Join(", ", args ?? new object[0]) + ")";
			calls.Add(line);
			Console.WriteLine("android: " + line);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}

	public static class AndroidJNI
	{
		public static int AttachCurrentThread()
		{
			// Nothing is attached and 0, the JNI success code, is always returned.
			Console.WriteLine("android: AttachCurrentThread()");
			return 0;
		}
	}
}
