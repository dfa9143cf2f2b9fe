// Stand-in for UnityEngine (engine): Component, Behaviour, MonoBehaviour and coroutine yield types.
using System;
using System.Collections;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public partial class Component : Object
	{
		internal GameObject m_GameObject;
		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject.transform; } }
		public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }
		public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }

		public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
		public Component GetComponent(string type) { return m_GameObject.GetComponent(type); }
		public Component[] GetComponents(Type type) { return m_GameObject.GetComponents(type); }
		public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
		public Component GetComponentInChildren(Type type) { return m_GameObject.GetComponentInChildren(type); }
		public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return m_GameObject.GetComponentsInChildren(type, includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { m_GameObject.SendMessage(methodName, value, options); }
		public void SendMessage(string methodName, SendMessageOptions options) { m_GameObject.SendMessage(methodName, options); }
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { m_GameObject.BroadcastMessage(methodName, parameter, options); }
	}

	public partial class Behaviour : Component
	{
		internal bool m_Enabled = true;
		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (this is MonoBehaviour) Engine.Sync((MonoBehaviour)this);
			}
		}
		public bool isActiveAndEnabled { get { return m_Enabled && m_GameObject.activeInHierarchy; } }
	}

	public partial class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken, m_On, m_Started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var c = new Coroutine(this, routine);
			Engine.s_Coroutines.Add(c);
			c.Step();
			return c;
		}
		public Coroutine StartCoroutine(string methodName, object value = null) { return Engine.Call(this, methodName, value) as Coroutine; }
		public void StopAllCoroutines() { Engine.Kill(this); }
		public void Invoke(string methodName, float time) { Engine.s_Invokes.Add(Tuple.Create(this, methodName, Time.time + time)); }
		public void CancelInvoke(string methodName) { Engine.s_Invokes.RemoveAll(i => i.Item1 == this && i.Item2 == methodName); }
	}

	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public class AsyncOperation : YieldInstruction, IWaitable
	{
		internal bool m_Done;
		public virtual bool isDone { get { return m_Done; } }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal bool m_Done;
		IEnumerator m_Routine;
		object m_Wait;
		float m_Wake;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_Owner = owner; m_Routine = routine; }

		internal bool Ready(bool endOfFrame)
		{
			// Only a destroyed owner ends the coroutine in this stub. Unity also stops it when the
			// owner's object is deactivated.
			if (!m_Owner) m_Done = true;
			if (m_Done || (m_Wait is WaitForEndOfFrame) != endOfFrame) return false;
			if (m_Wait is WaitForSeconds) return Time.time >= m_Wake;
			if (m_Wait is Coroutine) return ((Coroutine)m_Wait).m_Done;
			if (m_Wait is IWaitable) return ((IWaitable)m_Wait).isDone;
			return true;
		}

		internal void Step()
		{
			try { m_Done = !m_Routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); m_Done = true; }
			if (m_Done) return;
			m_Wait = m_Routine.Current;
			if (m_Wait is IEnumerator) m_Wait = m_Owner.StartCoroutine((IEnumerator)m_Wait);
			if (m_Wait is WaitForSeconds) m_Wake = Time.time + ((WaitForSeconds)m_Wait).m_Seconds;
		}
	}
}
