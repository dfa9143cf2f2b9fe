// Stand-in for UnityEngine (engine): GameObject with its components, activation and messages.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public partial class GameObject : Object
	{
		internal List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true, m_Asset, m_Keep;
		Transform m_Transform;
		/// <summary>
		/// This is a plain field, so any string is accepted; Unity's tag property throws when it is
		/// set to a tag that is not defined.
		/// </summary>
		public string tag = "Untagged";
		/// <summary>
		/// This is a plain field that accepts any int; Unity only accepts layers in the range 0 to
		/// 31 and logs an error otherwise.
		/// </summary>
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components) : this(name, (Transform)null)
		{
			foreach (Type t in components) AddComponent(t);
		}
		internal GameObject(string name, Transform parent)
		{
			this.name = name;
			m_Asset = parent != null ? parent.gameObject.m_Asset : Engine.s_BuildingAsset;
			m_Transform = new Transform();
			Attach(m_Transform);
			m_Transform.m_Parent = parent;
			if (parent != null) parent.m_Children.Add(m_Transform);
			else if (!m_Asset) Engine.s_Roots.Add(this);
		}

		internal void Attach(Component c)
		{
			c.m_GameObject = this;
			m_Components.Add(c);
			if (c is MonoBehaviour && !m_Asset) Engine.s_Behaviours.Add((MonoBehaviour)c);
		}

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return m_ActiveSelf; } }
		public bool activeInHierarchy
		{
			get { return m_ActiveSelf && !m_Destroyed && (m_Transform.m_Parent != null ? m_Transform.m_Parent.gameObject.activeInHierarchy : !m_Asset); }
		}
		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) return;
			m_ActiveSelf = value;
			Engine.Sync(this);
		}

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type t in new Type[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (t != null && GetComponent(t) == null) AddComponent(t);
			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			if (c is MonoBehaviour) Engine.Sync((MonoBehaviour)c);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(string className)
		{
			Type t = Engine.FindType(className);
			if (t != null) return AddComponent(t);
			Debug.LogError("AddComponent: class '" + className + "' not found");
			return null;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(string type)
		{
			foreach (Component c in m_Components) if (c.GetType().Name == type) return c;
			return null;
		}
		public Component[] GetComponents(Type type) { return (Component[])Collect(type, false, true); }
		public T[] GetComponents<T>() { return (T[])Collect(typeof(T), false, true); }
		public Component GetComponentInChildren(Type type) { Array a = Collect(type, true, false); return a.Length > 0 ? (Component)a.GetValue(0) : null; }
		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return (Component[])Collect(type, true, includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return (T[])Collect(typeof(T), true, includeInactive); }

		Array Collect(Type type, bool children, bool inactive)
		{
			var l = new List<object>();
			Collect(type, children, inactive, l);
			Array a = Array.CreateInstance(type, l.Count);
			((ICollection)l).CopyTo(a, 0);
			return a;
		}
		void Collect(Type type, bool children, bool inactive, List<object> l)
		{
			if (!inactive && !activeInHierarchy) return;
			foreach (Component c in m_Components) if (type.IsInstanceOfType(c)) l.Add(c);
			if (children) foreach (Transform t in m_Transform.m_Children) t.gameObject.Collect(type, true, inactive, l);
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { Message(methodName, value, options, false); }
		public void SendMessage(string methodName, SendMessageOptions options) { Message(methodName, null, options, false); }
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { Message(methodName, parameter, options, true); }
		void Message(string name, object value, SendMessageOptions options, bool down)
		{
			if (!Engine.Send(this, name, value, down) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		public static GameObject Find(string name) { return Engine.Find(name, false); }
	}
}
