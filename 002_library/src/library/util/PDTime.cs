using System;
using UnityEngine;

namespace library.util
{
	/* time since start-up from the engine's clock, and the wall clock */
	public class PDTime
	{
		public const int TIME_MILLISECONDS = 0;
		public const int TIME_SECONDS = 1;

		public static double getTime(int unit)
		{
			double seconds = Time.realtimeSinceStartup;
			if (unit == TIME_MILLISECONDS)
			{
				return seconds * 1000.0;
			}
			return seconds;
		}

		/* now in Unix seconds */
		public static long getTimeStamp()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}
	}
}
