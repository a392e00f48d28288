/*
 * Treats any reachability, carrier data or local network, as online.
 */
using UnityEngine;

namespace library.data
{
	/* facts about the device */
	public class SystemParameters
	{
		public bool isOnline()
		{
			return Application.internetReachability != NetworkReachability.NotReachable;
		}
	}
}
