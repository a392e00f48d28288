using UnityEngine;

namespace library.util
{
	/* log levels, all through the engine's log */
	public class Logger
	{
		public static void debug(object message)
		{
			Debug.Log(message);
		}

		public static void info(object message)
		{
			Debug.Log(message);
		}

		public static void warn(object message)
		{
			Debug.LogWarning(message);
		}

		/* what should never happen */
		public static void wtf(object message)
		{
			Debug.LogError(message);
		}
	}
}
