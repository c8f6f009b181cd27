// Stand-in for the Unity engine (not Unity's code): scene objects, components and messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public class RequireComponent : Attribute
	{
		public Type type;
		public RequireComponent(Type type) { this.type = type; }
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class RPC : Attribute { }

	public class Object
	{
		public string name;

		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (GameObject go in GameObject.scene)
				foreach (Component c in go.components)
					if (c is T) return (T)(Object)c;
			return null;
		}

		internal const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		// Calls a method of any access by name; an exception is logged, as Unity does.
		internal static void Invoke(object target, MethodInfo m, object[] args)
		{
			try { m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
		}
	}

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> scene = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();

		/// <summary>
		/// Unity's new GameObject also adds a Transform component; here the component list starts
		/// empty.
		/// </summary>
		public GameObject(string name)
		{
			this.name = name;
			scene.Add(this);
		}

		/// <summary>
		/// Matches the whole name exactly against every object made, earliest first. Unity's Find
		/// also takes hierarchy paths with '/' and skips inactive objects.
		/// </summary>
		public static GameObject Find(string name)
		{
			return scene.Find(go => go.name == name);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		// As Unity does: required components first, null [Serializable] fields filled, then Awake at once.
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.type) == null) AddComponent(r.type);
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
				if (f.FieldType.IsClass && f.FieldType != typeof(string) && f.FieldType.IsDefined(typeof(SerializableAttribute), false) && f.GetValue(c) == null)
					f.SetValue(c, Activator.CreateInstance(f.FieldType, true));
			components.Add(c);
			PlayerLoop.starting.Add(c);
			MethodInfo awake = type.GetMethod("Awake", AnyInstance, null, Type.EmptyTypes, null);
			if (awake != null) Invoke(c, awake, null);
			return c;
		}

		public T GetComponent<T>() where T : Component
		{
			return (T)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			return components.Find(c => type.IsInstanceOfType(c));
		}

		// Calls the method of that name, of any access, on each component, with the one argument or with none.
		public void SendMessage(string methodName, object value)
		{
			bool received = false;
			foreach (Component c in components.ToArray())
				foreach (MethodInfo m in c.GetType().GetMethods(AnyInstance))
				{
					if (m.Name != methodName) continue;
					ParameterInfo[] p = m.GetParameters();
					if (p.Length == 1 && (value == null || p[0].ParameterType.IsInstanceOfType(value)))
						Invoke(c, m, new object[] { value });
					else if (p.Length == 0)
						Invoke(c, m, null);
					else continue;
					received = true;
					break;
				}
			if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		// Sends an engine callback (OnPlayerConnected, ...) to every component that has it.
		internal static void Broadcast(string methodName, params object[] args)
		{
			foreach (GameObject go in scene.ToArray())
				foreach (Component c in go.components.ToArray())
				{
					MethodInfo m = c.GetType().GetMethod(methodName, AnyInstance);
					if (m != null) Invoke(c, m, m.GetParameters().Length == 0 ? null : args);
				}
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;

		public T GetComponent<T>() where T : Component
		{
			return gameObject == null ? null : gameObject.GetComponent<T>();
		}
	}

	public class MonoBehaviour : Component
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return PlayerLoop.Start(this, routine);
		}

		public void StopAllCoroutines()
		{
			PlayerLoop.Stop(this);
		}
	}
}
