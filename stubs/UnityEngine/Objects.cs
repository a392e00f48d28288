// Stand-in for the Unity engine: objects, components, behaviours and the host's frame loop.
// Plain: a registry of live objects, Start/Update called by name like the engine does.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		/* every live component, in creation order */
		internal static List<Component> live = new List<Component>();

		public string name;

		public static T FindObjectOfType<T>() where T : class
		{
			foreach (Component c in live)
			{
				if (c is T)
				{
					return c as T;
				}
			}
			return null;
		}

		public static void DestroyImmediate(Object obj)
		{
			GameObject go = obj as GameObject;
			if (go == null && obj is Component)
			{
				live.Remove((Component)obj);
				return;
			}
			if (go == null)
			{
				return;
			}
			for (int i = go.transform.childCount - 1; i >= 0; i--)
			{
				DestroyImmediate(go.transform.GetChild(i).gameObject);
			}
			go.transform.parent = null;
			foreach (Component c in go.components)
			{
				live.Remove(c);
			}
			go.destroyed = true;
		}
	}

	public class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool destroyed;

		public string tag = "Untagged";
		public Transform transform;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name, params Type[] types)
		{
			this.name = name;
			transform = (Transform)AddComponent(typeof(Transform));
			foreach (Type t in types)
			{
				AddComponent(t);
			}
		}

		public Renderer renderer
		{
			get { return GetComponent<Renderer>(); }
		}

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			c.name = name;
			components.Add(c);
			live.Add(c);
			return c;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public T GetComponent<T>() where T : class
		{
			foreach (Component c in components)
			{
				if (c is T)
				{
					return c as T;
				}
			}
			return null;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		public T GetComponent<T>() where T : class
		{
			return gameObject.GetComponent<T>();
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;
	}

	public class Transform : Component
	{
		private Transform parentTransform;
		private List<Transform> children = new List<Transform>();

		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1, 1, 1);

		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				if (parentTransform != null)
				{
					parentTransform.children.Remove(this);
				}
				parentTransform = value;
				if (value != null)
				{
					value.children.Add(this);
				}
			}
		}

		/* world position: the parents' positions added up, no rotation or scale */
		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
			set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}
	}

	public class Camera : Behaviour
	{
		/* the camera of the first live object tagged MainCamera */
		public static Camera main
		{
			get
			{
				foreach (Component c in live)
				{
					if (c is Camera && c.gameObject.tag == "MainCamera")
					{
						return (Camera)c;
					}
				}
				return null;
			}
		}
	}

	/// <summary>
	/// The host's side of the engine: runs frames the way the player does.
	/// </summary>
	public static class EngineLoop
	{
		/* advances the clock, starts new behaviours, then updates every live one */
		public static void step(float deltaTime)
		{
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			Time.realtimeSinceStartup += deltaTime;
			List<MonoBehaviour> behaviours = snapshot();
			foreach (MonoBehaviour b in behaviours)
			{
				if (!b.started && isLive(b))
				{
					b.started = true;
					call(b, "Start");
				}
			}
			foreach (MonoBehaviour b in behaviours)
			{
				if (b.started && b.enabled && isLive(b))
				{
					call(b, "Update");
				}
			}
		}

		/* sends a message such as OnApplicationPause to every live behaviour that has it */
		public static void broadcast(string method, params object[] args)
		{
			foreach (MonoBehaviour b in snapshot())
			{
				call(b, method, args);
			}
		}

		/* forgets every object and restarts the clock, for a new start */
		public static void reset()
		{
			Object.live.Clear();
			Time.time = 0;
			Time.realtimeSinceStartup = 0;
			Time.deltaTime = 0;
		}

		private static List<MonoBehaviour> snapshot()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (Component c in Object.live)
			{
				if (c is MonoBehaviour)
				{
					list.Add((MonoBehaviour)c);
				}
			}
			return list;
		}

		private static bool isLive(Component c)
		{
			return Object.live.Contains(c);
		}

		private static void call(MonoBehaviour b, string method, params object[] args)
		{
			MethodInfo m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
			if (m != null && m.GetParameters().Length == args.Length)
			{
				try
				{
					m.Invoke(b, args);
				}
				catch (TargetInvocationException e)
				{
					// one line, as the frame goes on
					Debug.LogError(e.InnerException.GetType().Name + ": " + e.InnerException.Message + " " + e.InnerException.StackTrace.Split('\n')[0].Trim());
				}
			}
		}
	}
}
