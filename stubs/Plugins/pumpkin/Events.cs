// Stand-in for the Flash display-list renderer (uniSWF): events and their dispatch.
// Listeners are called on the object the event is dispatched on, then, for a bubbling
// event, on each parent up to the stage.
using System.Collections.Generic;
using pumpkin.display;

namespace pumpkin.events
{
	public class CEvent
	{
		public string type;
		public DisplayObject target;
		public bool bubbles;

		public CEvent(string type, bool bubbles = false)
		{
			this.type = type;
			this.bubbles = bubbles;
		}
	}

	public class MouseEvent : CEvent
	{
		public const string CLICK = "click";
		public const string MOUSE_DOWN = "mouseDown";
		public const string MOUSE_UP = "mouseUp";
		public const string MOUSE_OVER = "mouseOver";
		public const string MOUSE_OUT = "mouseOut";

		public MouseEvent(string type) : base(type, true)
		{
		}
	}

	public class EventDispatcher
	{
		public delegate void EventCallback(CEvent e);

		private Dictionary<string, List<EventCallback>> listeners = new Dictionary<string, List<EventCallback>>();

		/* a listener already added for the type is not added twice */
		public void addEventListener(string type, EventCallback listener)
		{
			List<EventCallback> list;
			if (!listeners.TryGetValue(type, out list))
			{
				list = new List<EventCallback>();
				listeners[type] = list;
			}
			if (!list.Contains(listener))
			{
				list.Add(listener);
			}
		}

		public void dispatchEvent(CEvent e)
		{
			DisplayObject self = this as DisplayObject;
			if (e.target == null)
			{
				e.target = self;
			}
			List<EventCallback> list;
			if (listeners.TryGetValue(e.type, out list))
			{
				foreach (EventCallback listener in new List<EventCallback>(list))
				{
					listener(e);
				}
			}
			if (e.bubbles && self != null && self.parent != null)
			{
				self.parent.dispatchEvent(e);
			}
		}
	}
}
