// Stand-in for UnityEngine (engine): Object base with fake null, Instantiate (deep copy) and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 4, NotEditable = 8, HideAndDontSave = 13 }

	public class Object
	{
		static int s_NextId;
		int m_Id = ++s_NextId;
		string m_Name = "";
		internal bool m_Destroyed;
		public HideFlags hideFlags;

		public virtual string name { get { return m_Name; } set { m_Name = value; } }
		public int GetInstanceID() { return m_Id; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override int GetHashCode() { return m_Id; }
		public override bool Equals(object o) { return (o == null || o is Object) && this == (Object)o; }

		static bool Dead(Object o) { return (object)o == null || o.m_Destroyed; }
		public static bool operator ==(Object a, Object b) { return Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !Dead(o); }

		public static void Destroy(Object obj, float t = 0f) { if (obj) Engine.s_Destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }
		public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }
		public static void DontDestroyOnLoad(Object obj)
		{
			GameObject go = obj is Component ? ((Component)obj).gameObject : obj as GameObject;
			if (go) go.transform.root.gameObject.m_Keep = true;
		}
		public static Object FindObjectOfType(Type type) { Object[] all = FindObjectsOfType(type); return all.Length > 0 ? all[0] : null; }
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static T[] FindObjectsOfType<T>() where T : Object { return (T[])FindObjectsOfType(typeof(T)); }
		public static Object[] FindObjectsOfType(Type type) { return Engine.Collect(type, Engine.AllObjects, true); }

		public static Object Instantiate(Object original) { return Clone(original, null, Quaternion.identity); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, position, rotation); }

		static Object Clone(Object original, Vector3? pos, Quaternion rot)
		{
			GameObject go = original is Component ? ((Component)original).gameObject : original as GameObject;
			// An object that is neither a game object nor a component gets a shallow memberwise
			// copy with a new id and the same name. Unity instead copies its serialized data and
			// appends "(Clone)" to the name.
			if (go == null)
			{
				Object copy = (Object)original.MemberwiseClone();
				copy.m_Id = ++s_NextId;
				return copy;
			}
			var map = new Dictionary<object, object>();
			GameObject root = CloneTree(go, null, map);
			foreach (KeyValuePair<object, object> p in map)
				if (p.Key is Component && !(p.Key is Transform))
					CopyFields(p.Key, p.Value, p.Key.GetType(), map);
			root.name = go.name + "(Clone)";
			root.transform.position = pos ?? go.transform.position;
			root.transform.rotation = pos.HasValue ? rot : go.transform.rotation;
			Engine.Sync(root);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map)
		{
			var dst = new GameObject(src.name, parent);
			dst.tag = src.tag;
			dst.layer = src.layer;
			dst.m_ActiveSelf = src.m_ActiveSelf;
			map[src] = dst;
			map[src.transform] = dst.transform;
			dst.transform.localPosition = src.transform.localPosition;
			dst.transform.localRotation = src.transform.localRotation;
			dst.transform.localScale = src.transform.localScale;
			foreach (Component c in src.m_Components)
			{
				if (c is Transform) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				if (c is Behaviour) ((Behaviour)n).m_Enabled = ((Behaviour)c).m_Enabled;
				dst.Attach(n);
				map[c] = n;
			}
			foreach (Transform child in src.transform)
				CloneTree(child.gameObject, dst.transform, map);
			return dst;
		}

		// Copies the fields Unity would serialize; other references keep the copy's own constructor values.
		static void CopyFields(object src, object dst, Type t, Dictionary<object, object> map)
		{
			// Every instance field is copied whatever its visibility, including private fields
			// without SerializeField and fields marked NonSerialized. Unity's clone only carries
			// serialized fields.
			for (; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object v = f.GetValue(src);
					if (v == null || f.FieldType.IsValueType || v is string || Copyable(v.GetType()))
						f.SetValue(dst, CopyValue(v, map));
				}
		}

		static bool Copyable(Type t)
		{
			return typeof(Object).IsAssignableFrom(t) || t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) || (t.IsDefined(typeof(SerializableAttribute), false) && t.IsClass && !typeof(Delegate).IsAssignableFrom(t));
		}

		static object CopyValue(object v, Dictionary<object, object> map)
		{
			object m;
			if (v == null || v is string || v.GetType().IsValueType) return v;
			if (v is Object) return map.TryGetValue(v, out m) ? m : v;
			if (v is Array)
			{
				Array a = (Array)((Array)v).Clone();
				for (int i = 0; i < a.Length; i++) a.SetValue(CopyValue(a.GetValue(i), map), i);
				return a;
			}
			if (v is IList)
			{
				IList l = (IList)Activator.CreateInstance(v.GetType());
				foreach (object o in (IList)v) l.Add(CopyValue(o, map));
				return l;
			}
			if (!Copyable(v.GetType())) return v;
			object copy = Activator.CreateInstance(v.GetType(), true);
			CopyFields(v, copy, v.GetType(), map);
			return copy;
		}
	}
}
