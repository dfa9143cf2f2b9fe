using System;
using System.Collections;
using System.Collections.Generic;
using TalviNia;
using UnityEngine;

/// <summary>
/// Shows one sprite state: the direct child carrying a UISprite whose name matches; the other
/// such children are hidden.
/// </summary>
public class SpriteController : MonoBehaviour
{
	public void SetSprite(string spriteName)
	{
		foreach (Transform child in transform)
		{
			if (child.GetComponent<UISprite>() != null)
			{
				child.gameObject.SetActive(child.name == spriteName);
			}
		}
	}

	public void HideAllSprites()
	{
		SetSprite(null);
	}
}

public enum ButtonSpriteState
{
	DEFAULT_FORCED,
	TAPPED,
	ON_FORCED
}

public class ButtonSpriteController : MonoBehaviour
{
	public UISprite m_sprite;
	public string m_defaultSprite;
	public string m_tappedSprite;
	public string m_onSprite;

	public void SetButtonSpriteState(ButtonSpriteState state)
	{
		UISprite sprite = m_sprite != null ? m_sprite : GetComponentInChildren<UISprite>();
		if (sprite != null)
		{
			sprite.spriteName = state == ButtonSpriteState.TAPPED ? m_tappedSprite : (state == ButtonSpriteState.ON_FORCED ? m_onSprite : m_defaultSprite);
		}
	}
}

/// <summary>
/// Puts the text of locID in the current language on the label beside it, each time it is shown and
/// on Start (so an id set right after the label was added applies).
/// </summary>
public class LocaliseLabel : MonoBehaviour
{
	public string locID;

	public void OnEnable()
	{
		if (!string.IsNullOrEmpty(locID))
		{
			DoLocaliseLabel();
		}
	}

	public void Start()
	{
		OnEnable();
	}

	public void DoLocaliseLabel()
	{
		GetComponent<UILabel>().text = LocManager.Instance.GetLocString(locID);
	}

	public void DoLocaliseLabel(string id)
	{
		locID = id;
		DoLocaliseLabel();
	}
}

/// <summary>
/// Flips on each click, shows m_onState or m_offState, and raises OnEnable or OnDisable.
/// </summary>
public class UIToggleButton : MonoBehaviour
{
	public delegate void ButtonEvent(UIToggleButton button);

	public event ButtonEvent OnEnable;

	public event ButtonEvent OnDisable;

	public bool m_enabled;
	public GameObject m_onState;
	public GameObject m_offState;

	public void Start()
	{
		SetEnabled(m_enabled);
	}

	public void OnClick()
	{
		SetEnabled(!m_enabled);
		ButtonEvent handler = m_enabled ? OnEnable : OnDisable;
		if (handler != null)
		{
			handler(this);
		}
	}

	public void SetEnabled(bool enable)
	{
		m_enabled = enable;
		if (m_onState != null)
		{
			m_onState.SetActive(enable);
		}
		if (m_offState != null)
		{
			m_offState.SetActive(!enable);
		}
	}

	public bool IsEnabled()
	{
		return m_enabled;
	}
}

/// <summary>
/// Counts the label beside it from one number to another over duration seconds.
/// </summary>
public class UICounterDisplay : MonoBehaviour
{
	public float duration = 1f;
	private int m_from;
	private int m_to;
	private float m_time = -1f;

	public void Display(int from, int to)
	{
		m_from = from;
		m_to = to;
		m_time = 0f;
		Show(duration > 0f ? from : to);
	}

	public void Update()
	{
		if (m_time >= 0f)
		{
			m_time += Time.deltaTime;
			float t = Mathf.Clamp01(m_time / duration);
			Show((int)Math.Round(m_from + (m_to - m_from) * t));
			if (t >= 1f)
			{
				m_time = -1f;
			}
		}
	}

	private void Show(int value)
	{
		GetComponent<UILabel>().text = value.ToString();
	}
}

/// <summary>
/// On click sends m_callbackName with the clicked object to m_sceneController and fires
/// m_ruleEventToTrigger as a screen event.
/// </summary>
public class GenericButtonCallback : MonoBehaviour
{
	public GameObject m_sceneController;
	public string m_callbackName;
	public string m_ruleEventToTrigger;

	public void OnClick()
	{
		if (!enabled)
		{
			return;
		}
		if (m_sceneController != null && !string.IsNullOrEmpty(m_callbackName))
		{
			m_sceneController.SendMessage(m_callbackName, gameObject, SendMessageOptions.DontRequireReceiver);
		}
		ScreenContext screen = m_sceneController != null ? m_sceneController.GetComponent<ScreenContext>() : ScreenContext.Instance;
		if (screen != null && !string.IsNullOrEmpty(m_ruleEventToTrigger))
		{
			screen.FireScreenEvent(m_ruleEventToTrigger, gameObject);
		}
	}
}

/// <summary>
/// Registers its object under elementTag (or the object's name) for GetElements.
/// </summary>
public class UIElementTag : MonoBehaviour
{
	private static Dictionary<string, List<UIElementTag>> s_elements = new Dictionary<string, List<UIElementTag>>();

	public string elementTag;
	public float utilityValue;
	private string m_registeredAs;

	public void Awake()
	{
		Refresh();
	}

	public void Refresh()
	{
		OnDestroy();
		m_registeredAs = string.IsNullOrEmpty(elementTag) ? name : elementTag;
		if (!s_elements.ContainsKey(m_registeredAs))
		{
			s_elements[m_registeredAs] = new List<UIElementTag>();
		}
		s_elements[m_registeredAs].Add(this);
	}

	public void OnDestroy()
	{
		List<UIElementTag> list;
		if (m_registeredAs != null && s_elements.TryGetValue(m_registeredAs, out list))
		{
			list.Remove(this);
		}
	}

	public static List<UIElementTag> GetElements(string tag)
	{
		List<UIElementTag> list;
		if (!s_elements.TryGetValue(tag, out list))
		{
			return new List<UIElementTag>();
		}
		list.RemoveAll(delegate(UIElementTag e) { return e == null; });
		return new List<UIElementTag>(list);
	}
}

/// <summary>
/// Copies rows into its grid (a UIGrid below it, or itself) and lays them out.
/// </summary>
public class ScrollViewModule : MonoBehaviour
{
	public UIGrid grid;
	private List<GameObject> m_items = new List<GameObject>();

	private UIGrid Grid()
	{
		if (grid == null)
		{
			UIGrid[] grids = GetComponentsInChildren<UIGrid>(true);
			grid = grids.Length > 0 ? grids[0] : null;
		}
		return grid;
	}

	public GameObject AddItem(GameObject prefab)
	{
		GameObject item = NGUITools.AddChild(Grid() != null ? grid.gameObject : gameObject, prefab);
		item.SetActive(true);
		m_items.Add(item);
		Reposition();
		return item;
	}

	public void RemoveItem(GameObject item)
	{
		m_items.Remove(item);
		item.SetActive(false);
		Destroy(item);
		Reposition();
	}

	public void RemoveAll()
	{
		foreach (GameObject item in m_items.ToArray())
		{
			RemoveItem(item);
		}
	}

	public void Reposition()
	{
		if (Grid() != null)
		{
			grid.Reposition();
		}
	}
}

/// <summary>
/// Runs queued steps in order, each followed by its delay (or the time a step function returns);
/// steps start on their own on the next frame, or at once with Begin.
/// </summary>
public class UIAnimationSequencer : MonoBehaviour
{
	public enum StepTypes
	{
		SetActive,
		UpdateLabel,
		PlayAnimation
	}

	private class Step
	{
		public StepTypes type;
		public Func<object, GameObject, float, float> action;
		public object data;
		public GameObject target;
		public float delay;
		public Action<object, GameObject, float> onComplete;
	}

	private Queue<Step> m_steps = new Queue<Step>();
	private bool m_running;

	public void AddStep(Func<object, GameObject, float, float> action, object data, GameObject target = null, float delay = 0f, Action<object, GameObject, float> onComplete = null)
	{
		Add(StepTypes.SetActive, action, data, target, delay, onComplete);
	}

	public void AddStep(StepTypes type, object data, GameObject target, float delay = 0f, Action<object, GameObject, float> onComplete = null)
	{
		Add(type, null, data, target, delay, onComplete);
	}

	private void Add(StepTypes type, Func<object, GameObject, float, float> action, object data, GameObject target, float delay, Action<object, GameObject, float> onComplete)
	{
		Step step = new Step();
		step.type = type;
		step.action = action;
		step.data = data;
		step.target = target;
		step.delay = delay;
		step.onComplete = onComplete;
		m_steps.Enqueue(step);
	}

	public void Begin()
	{
		if (!m_running && m_steps.Count > 0)
		{
			m_running = true;
			StartCoroutine(Run());
		}
	}

	public void Update()
	{
		Begin();
	}

	private IEnumerator Run()
	{
		while (m_steps.Count > 0)
		{
			Step step = m_steps.Dequeue();
			float wait = step.delay;
			if (step.action != null)
			{
				wait = step.action(step.data, step.target, step.delay);
			}
			else if (step.target != null && step.type == StepTypes.SetActive)
			{
				step.target.SetActive((bool)step.data);
			}
			else if (step.target != null && step.type == StepTypes.UpdateLabel)
			{
				step.target.GetComponent<UILabel>().text = (string)step.data;
			}
			else if (step.target != null && step.target.animation != null)
			{
				step.target.animation.Play();
			}
			if (step.onComplete != null)
			{
				step.onComplete(step.data, step.target, wait);
			}
			if (wait > 0f)
			{
				yield return new WaitForSeconds(wait);
			}
		}
		m_running = false;
	}
}
