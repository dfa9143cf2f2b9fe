/*
 * Moves registered objects from one camera setup to another. Activate turns on the target camera
 * and its UICamera, turns off the source UICamera, and reparents every registered object under the
 * target camera on that camera's layer. Deactivate, which also runs from Awake, reverses this
 * using the parent and layer recorded when each object was added. The dictionary keeps that
 * recorded state for each object across switches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Utilities;

public class CullingCamera : MonoBehaviour
{
	[Serializable]
	public class CullingData
	{
		public Camera camera;

		public UICamera uiCamera;
	}

	public class CulledObjectData
	{
		public Transform parent;

		public int layer;

		public UIWidget[] widgets;

		public FollowTarget anchor;
	}

	/// <summary>
	/// Only m_from.uiCamera and both m_to fields are used, so all three must be assigned before
	/// Awake.
	/// </summary>
	public CullingCamera.CullingData m_from = new CullingCamera.CullingData();

	public CullingCamera.CullingData m_to = new CullingCamera.CullingData();

	private Dictionary<GameObject, CullingCamera.CulledObjectData> m_culledObjects = new Dictionary<GameObject, CullingCamera.CulledObjectData>();

	public void Awake()
	{
		this.Deactivate();
	}

	public void Activate()
	{
		this.m_to.camera.enabled = true;
		this.m_to.uiCamera.enabled = true;
		this.m_from.uiCamera.enabled = false;
		foreach (GameObject culledObject in this.m_culledObjects.Keys)
		{
			this.SetObjectToCull(culledObject);
		}
	}

	public void Deactivate()
	{
		this.m_to.camera.enabled = false;
		this.m_to.uiCamera.enabled = false;
		this.m_from.uiCamera.enabled = true;
		foreach (GameObject culledObject in this.m_culledObjects.Keys)
		{
			this.RestoreCulledObject(culledObject);
		}
	}

	/// <summary>
	/// Records the object's current parent, layer and child widgets but does not move it; the
	/// object moves on the next Activate. Null objects and objects already registered are ignored.
	/// </summary>
	public void AddCulledObject(GameObject obj)
	{
		if (obj == null || this.m_culledObjects.ContainsKey(obj))
		{
			return;
		}
		CullingCamera.CulledObjectData cOD = new CullingCamera.CulledObjectData();
		cOD.parent = obj.transform.parent;
		cOD.layer = obj.layer;
		cOD.widgets = obj.GetComponentsInChildren<UIWidget>();
		this.m_culledObjects.Add(obj, cOD);
	}

	public void RemoveCulledObject(GameObject obj)
	{
		this.RestoreCulledObject(obj);
		this.m_culledObjects.Remove(obj);
	}

	private void SetObjectToCull(GameObject obj)
	{
		if (!this.m_culledObjects.ContainsKey(obj))
		{
			this.AddCulledObject(obj);
		}
		// The world position is saved before reparenting and re-applied after the widgets are told
		// that their parent changed.
		Vector3 position = obj.transform.position;
		obj.transform.parent = this.m_to.camera.transform;
		UIWidget[] widgets = this.m_culledObjects[obj].widgets;
		for (int i = 0; i < widgets.Length; i++)
		{
			UIWidget widget = widgets[i];
			widget.ParentHasChanged();
		}
		obj.transform.position = position;
		LayerHelpers.SetLayersRecursively(obj, this.m_to.camera.gameObject.layer, float.PositiveInfinity);
	}

	private void RestoreCulledObject(GameObject obj)
	{
		if (this.m_culledObjects.ContainsKey(obj))
		{
			obj.transform.parent = this.m_culledObjects[obj].parent;
			// Any FollowTarget on the object is removed when it goes back.
			UnityEngine.Object.Destroy(obj.GetComponent<FollowTarget>());
			UIWidget[] widgets = this.m_culledObjects[obj].widgets;
			for (int i = 0; i < widgets.Length; i++)
			{
				UIWidget widget = widgets[i];
				widget.ParentHasChanged();
			}
			LayerHelpers.SetLayersRecursively(obj, this.m_culledObjects[obj].layer, float.PositiveInfinity);
		}
	}
}
