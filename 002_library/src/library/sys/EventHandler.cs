using System.Collections.Generic;

namespace library.sys
{
	/// <summary>
	/// Hands messages from the native side ("name:data") to the listeners registered for the name.
	/// </summary>
	public class EventHandler
	{
		private static EventHandler instance;

		private Dictionary<string, List<IEventListener>> listeners = new Dictionary<string, List<IEventListener>>();

		public static EventHandler getInstance()
		{
			if (instance == null)
			{
				instance = new EventHandler();
			}
			return instance;
		}

		public void registerNativeCallback(string name, IEventListener listener)
		{
			if (!listeners.ContainsKey(name))
			{
				listeners[name] = new List<IEventListener>();
			}
			listeners[name].Add(listener);
		}

		/* splits at the first colon; a message without one has empty data */
		public void callback(string message)
		{
			int colon = message.IndexOf(':');
			string name = colon == -1 ? message : message.Substring(0, colon);
			string data = colon == -1 ? string.Empty : message.Substring(colon + 1);
			if (listeners.ContainsKey(name))
			{
				foreach (IEventListener listener in listeners[name].ToArray())
				{
					listener.handleEvent(name, data);
				}
			}
		}
	}
}
