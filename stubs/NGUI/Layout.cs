// Stand-in for NGUI (UI plug-in): panels, grid layout, anchors, slider, NGUITools and NGUIMath helpers.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
}

public class UIPanel : MonoBehaviour
{
	public Vector4 clipRange;
}

/// <summary>
/// Nothing is positioned here, whereas NGUI's anchor keeps its object at a side or corner of the
/// screen or its container.
/// </summary>
public class UIAnchor : MonoBehaviour
{
	public UIWidget widgetContainer;
}

public class UIDragObject : MonoBehaviour
{
	public Transform target;
}

/// <summary>
/// Both methods do nothing here, whereas NGUI's draggable panel scrolls its contents back to the
/// start or to the given drag amount.
/// </summary>
public class UIDraggablePanel : MonoBehaviour
{
	public void ResetPosition()
	{
	}

	public void SetDragAmount(float x, float y, bool updateScrollbars)
	{
	}
}

public class UISlider : MonoBehaviour
{
	public Transform foreground;
	public int numberOfSteps;
	public float rawValue = 1f;

	public float sliderValue
	{
		get { return numberOfSteps > 1 ? (float)Math.Round(rawValue * (numberOfSteps - 1)) / (numberOfSteps - 1) : rawValue; }
		// Setting the value only stores it; NGUI's slider also resizes the foreground and notifies
		// its event receiver.
		set { rawValue = Mathf.Clamp01(value); }
	}
}

public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool repositionNow;
	public bool sorted;
	public bool hideInactive = true;
	private bool m_started;

	void Start()
	{
		m_started = true;
		Reposition();
	}

	void Update()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	// Lays the children out cell by cell from the grid's origin (rows going down), as NGUI does.
	public void Reposition()
	{
		if (!m_started)
		{
			repositionNow = true;
			return;
		}
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform t = transform.GetChild(i);
			if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
		}
		if (sorted) list.Sort(delegate(Transform a, Transform b) { return string.Compare(a.name, b.name); });
		int x = 0;
		int y = 0;
		foreach (Transform t in list)
		{
			float z = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal ? new Vector3(cellWidth * x, -cellHeight * y, z) : new Vector3(cellWidth * y, -cellHeight * x, z);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				y++;
			}
		}
	}
}

public static class NGUITools
{
	public static GameObject AddChild(GameObject parent)
	{
		return Attach(parent, new GameObject());
	}

	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		return Attach(parent, UnityEngine.Object.Instantiate(prefab) as GameObject);
	}

	static GameObject Attach(GameObject parent, GameObject go)
	{
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	// Like NGUI for Unity 4: activating an object whose children are all inactive activates them too.
	public static void SetActive(GameObject go, bool state)
	{
		if (go == null) return;
		go.SetActive(state);
		if (!state) return;
		Transform t = go.transform;
		for (int i = 0; i < t.childCount; i++)
		{
			if (t.GetChild(i).gameObject.activeSelf) return;
		}
		for (int i = 0; i < t.childCount; i++)
		{
			SetActive(t.GetChild(i).gameObject, true);
		}
	}
}

public static class NGUIMath
{
	// A plain box: each widget under the transform counts as its local scale (NGUI 2's widget size) around its position.
	public static Bounds CalculateRelativeWidgetBounds(Transform root)
	{
		UIWidget[] widgets = root.GetComponentsInChildren<UIWidget>();
		if (widgets.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
		Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
		foreach (UIWidget w in widgets)
		{
			Vector3 c = root.InverseTransformPoint(w.transform.position);
			Vector3 h = w.transform.localScale * 0.5f;
			min = new Vector3(Mathf.Min(min.x, c.x - Math.Abs(h.x)), Mathf.Min(min.y, c.y - Math.Abs(h.y)), Mathf.Min(min.z, c.z - Math.Abs(h.z)));
			max = new Vector3(Mathf.Max(max.x, c.x + Math.Abs(h.x)), Mathf.Max(max.y, c.y + Math.Abs(h.y)), Mathf.Max(max.z, c.z + Math.Abs(h.z)));
		}
		return new Bounds((min + max) * 0.5f, max - min);
	}
}
