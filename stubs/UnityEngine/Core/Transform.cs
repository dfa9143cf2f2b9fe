// Stand-in for UnityEngine (engine): Transform hierarchy with local/world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public partial class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal List<Transform> m_Children = new List<Transform>();
		Vector3 m_Pos = Vector3.zero, m_Scale = Vector3.one;
		Quaternion m_Rot = Quaternion.identity;

		internal Transform() { }

		public Transform parent { get { return m_Parent; } set { SetParent(value); } }
		public void SetParent(Transform parent, bool worldPositionStays = true)
		{
			Vector3 pos = position;
			Quaternion rot = rotation;
			if (m_Parent != null) m_Parent.m_Children.Remove(this);
			else Engine.s_Roots.Remove(gameObject);
			m_Parent = parent;
			if (parent != null) parent.m_Children.Add(this);
			else if (!gameObject.m_Asset) Engine.s_Roots.Add(gameObject);
			// Only world position and rotation are restored, and localScale keeps its old value.
			// Unity also adjusts localScale to keep the world scale when worldPositionStays is
			// true.
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
			}
			Engine.Sync(gameObject);
		}
		public Transform root { get { return m_Parent == null ? this : m_Parent.root; } }
		public int childCount { get { return m_Children.Count; } }
		public int GetChildCount() { return m_Children.Count; }
		/// <summary>
		/// An index out of range throws the List's ArgumentOutOfRangeException here, whereas Unity
		/// throws a UnityException for a child out of bounds.
		/// </summary>
		public Transform GetChild(int index) { return m_Children[index]; }
		public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				t = t.m_Children.Find(c => c.name == part);
				if (t == null) return null;
			}
			return t;
		}
		public Transform FindChild(string name) { return Find(name); }

		public Vector3 localPosition { get { return m_Pos; } set { m_Pos = value; } }
		public Quaternion localRotation { get { return m_Rot; } set { m_Rot = value; } }
		public Vector3 localScale { get { return m_Scale; } set { m_Scale = value; } }
		public Vector3 localEulerAngles { get { return m_Rot.eulerAngles; } set { m_Rot = Quaternion.Euler(value); } }
		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(m_Pos, m_Rot, m_Scale);
				return m_Parent == null ? local : m_Parent.localToWorldMatrix * local;
			}
		}
		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }
		public Vector3 position
		{
			get { return m_Parent == null ? m_Pos : m_Parent.localToWorldMatrix.MultiplyPoint3x4(m_Pos); }
			set { m_Pos = m_Parent == null ? value : m_Parent.worldToLocalMatrix.MultiplyPoint3x4(value); }
		}
		public Quaternion rotation
		{
			get { return m_Parent == null ? m_Rot : m_Parent.rotation * m_Rot; }
			set { m_Rot = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale { get { return m_Parent == null ? m_Scale : Vector3.Scale(m_Parent.lossyScale, m_Scale); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 right { get { return rotation * Vector3.right; } }

		public Vector3 TransformPoint(Vector3 position) { return localToWorldMatrix.MultiplyPoint3x4(position); }
		public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
		public Vector3 InverseTransformPoint(Vector3 position) { return worldToLocalMatrix.MultiplyPoint3x4(position); }
		public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(dir, worldUp);
		}
		public void Rotate(Vector3 axis, float angle) { m_Rot = m_Rot * Quaternion.AngleAxis(angle, axis); }
	}
}
