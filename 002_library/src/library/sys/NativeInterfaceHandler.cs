/*
 * Reaches the running Android activity through UnityPlayer's static currentActivity field for
 * native calls.
 */
using UnityEngine;

namespace library.sys
{
	/* the native side of the app */
	public class NativeInterfaceHandler
	{
		public static AndroidJavaObject getAndroidActivity()
		{
			AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			return player.GetStatic<AndroidJavaObject>("currentActivity");
		}
	}
}
