// Stand-in for NGUI (UI plug-in): click delivery (UICamera.Notify) to listeners, button messages, button activation and buttons.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go != null && go.activeInHierarchy)
		{
			go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
		}
	}
}

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);

	public VoidDelegate onClick;
	public BoolDelegate onPress;

	void OnClick()
	{
		if (onClick != null) onClick(gameObject);
	}

	void OnPress(bool isPressed)
	{
		if (onPress != null) onPress(gameObject, isPressed);
	}

	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		if (listener == null) listener = go.AddComponent<UIEventListener>();
		return listener;
	}
}

public class UIButton : MonoBehaviour
{
	// Like NGUI: the button is enabled while its collider is, so a disabled button takes no touches.
	public bool isEnabled
	{
		get { Collider col = GetComponent<Collider>(); return col != null && col.enabled; }
		set { Collider col = GetComponent<Collider>(); if (col != null) col.enabled = value; }
	}
}

public class UIButtonMessage : MonoBehaviour
{
	/// <summary>
	/// OnMouseOver, OnMouseOut and OnDoubleClick never trigger in this stub, since it has no hover
	/// or double-click handler; NGUI's component does handle them.
	/// </summary>
	public enum Trigger { OnClick, OnMouseOver, OnMouseOut, OnPress, OnRelease, OnDoubleClick }

	public GameObject target;
	public string functionName;
	public Trigger trigger = Trigger.OnClick;
	public bool includeChildren;

	void OnClick()
	{
		if (enabled && trigger == Trigger.OnClick) Send();
	}

	void OnPress(bool isPressed)
	{
		if (enabled && trigger == (isPressed ? Trigger.OnPress : Trigger.OnRelease)) Send();
	}

	void Send()
	{
		if (string.IsNullOrEmpty(functionName)) return;
		GameObject receiver = target != null ? target : gameObject;
		if (!includeChildren)
		{
			receiver.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
			return;
		}
		foreach (Transform t in receiver.GetComponentsInChildren<Transform>())
		{
			t.gameObject.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}
}

/// <summary>
/// Empty here, whereas NGUI's button sound plays a clip on click.
/// </summary>
public class UIButtonSound : MonoBehaviour
{
}

// A click sets its target active (state) or inactive.
public class UIButtonActivate : MonoBehaviour
{
	public GameObject target;
	public bool state = true;

	void OnClick()
	{
		if (target != null) target.SetActive(state);
	}
}
