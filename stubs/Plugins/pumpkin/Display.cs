// Stand-in for the Flash display-list renderer (uniSWF): display objects, containers, the
// stage and text fields. Nothing is drawn; the tree, names and properties are kept.
using System.Collections.Generic;
using pumpkin.events;

namespace pumpkin.display
{
	public class DisplayObject : EventDispatcher
	{
		public string name;
		public bool visible = true;
		public float x;
		public float y;
		public float scaleX = 1;
		public float scaleY = 1;
		public float alpha = 1;
		public float width;
		public float height;

		private DisplayObjectContainer parentContainer;

		public DisplayObjectContainer parent
		{
			get { return parentContainer; }
			internal set { parentContainer = value; }
		}

		/* a leaf has no children */
		public virtual DisplayObject getChildByName(string name)
		{
			return null;
		}
	}

	public class DisplayObjectContainer : DisplayObject
	{
		private List<DisplayObject> children = new List<DisplayObject>();

		public int numChildren
		{
			get { return children.Count; }
		}

		/* takes the child from its old parent and puts it on top */
		public DisplayObject addChild(DisplayObject child)
		{
			if (child == null)
			{
				return null;
			}
			if (child.parent != null)
			{
				child.parent.removeChild(child);
			}
			children.Add(child);
			child.parent = this;
			return child;
		}

		public DisplayObject removeChild(DisplayObject child)
		{
			if (child != null && child.parent == this)
			{
				children.Remove(child);
				child.parent = null;
			}
			return child;
		}

		public void removeAllChildren()
		{
			foreach (DisplayObject child in children)
			{
				child.parent = null;
			}
			children.Clear();
		}

		public DisplayObject getChildAt(int index)
		{
			if (index < 0 || index >= children.Count)
			{
				return null;
			}
			return children[index];
		}

		public int getChildIndex(DisplayObject child)
		{
			return children.IndexOf(child);
		}

		public void setChildIndex(DisplayObject child, int index)
		{
			if (!children.Remove(child))
			{
				return;
			}
			if (index < 0)
			{
				index = 0;
			}
			if (index > children.Count)
			{
				index = children.Count;
			}
			children.Insert(index, child);
		}

		public override DisplayObject getChildByName(string name)
		{
			foreach (DisplayObject child in children)
			{
				if (child.name == name)
				{
					return child;
				}
			}
			return null;
		}
	}

	public class Stage : DisplayObjectContainer
	{
		private static Stage current;

		/* the one stage, made on first use; a host or test may set a fresh one */
		public static Stage instance
		{
			get
			{
				if (current == null)
				{
					current = new Stage();
				}
				return current;
			}
			set { current = value; }
		}

		public Stage()
		{
			name = "stage";
		}

		public void updateBounds()
		{
		}
	}
}

namespace pumpkin.text
{
	public class TextField : pumpkin.display.DisplayObject
	{
		public string text = "";
	}
}
