using System.Collections.Generic;
using TalviNia;
using UnityEngine;

/// <summary>
/// Base of every screen: finds its named UI elements, sets their text and sprites, fires screen
/// events into the rules through its RulesHandle and hears the GameManager's scene changes.
/// </summary>
public partial class ScreenContext : MonoBehaviour
{
	public enum TextCaseFormat
	{
		Upper,
		Normal
	}

	public class PopupValidator
	{
		public PopupUIManager m_popupManager;
	}

	public static ScreenContext Instance;

	protected GameManager m_gameManager;

	protected RulesHandle m_rulesHandle;

	protected PopupValidator m_popupValidator = new PopupValidator();

	public virtual void Awake()
	{
		Instance = this;
		m_gameManager = Singleton<GameManager>.Instance;
		m_rulesHandle = GetComponent<RulesHandle>();
		if (m_rulesHandle == null)
		{
			m_rulesHandle = gameObject.AddComponent<RulesHandle>();
		}
		m_gameManager.OnPreTransitionScene += transitionSceneEvent_OnPreTransitionScene;
		m_gameManager.OnTransitionScene += transitionSceneEvent_OnPostTransitionScene;
		m_gameManager.SceneLoaded();
	}

	public virtual void Start()
	{
		m_popupValidator.m_popupManager = (PopupUIManager)FindObjectOfType(typeof(PopupUIManager));
	}

	public virtual void Update()
	{
	}

	/// <summary>
	/// Looks among the screen's children first, then the whole scene, inactive objects included.
	/// </summary>
	public GameObject GetElement(string elementName)
	{
		GameObject element = ModuleContext.FindChild(transform, elementName);
		if (element == null)
		{
			foreach (Object t in Resources.FindObjectsOfTypeAll(typeof(Transform)))
			{
				if (t.name == elementName)
				{
					return ((Transform)t).gameObject;
				}
			}
		}
		return element;
	}

	public void SetText(string elementName, string text)
	{
		GetElement(elementName).GetComponent<UILabel>().text = text;
	}

	public void SetTextLocID(string elementName, string locID, TextCaseFormat format = TextCaseFormat.Normal, string suffix = "")
	{
		string text = LocManager.Instance.GetLocString(locID);
		SetText(elementName, (format == TextCaseFormat.Upper ? text.ToUpper() : text) + suffix);
	}

	public void SetImage(string elementName, string spriteName)
	{
		GetElement(elementName).GetComponent<UISprite>().spriteName = spriteName;
	}

	public void FireScreenEvent(string eventName, GameObject target = null)
	{
		RulesEventsTracker.RecordEvent(eventName);
		m_rulesHandle.FireEvent(eventName, gameObject, target != null ? target : gameObject);
	}

	/// <summary>
	/// A button asks its screen to leave; the scene comes from the button's ButtonSceneChange.
	/// </summary>
	public virtual void TransitionScreen(GameObject source)
	{
		ButtonSceneChange change = source != null ? source.GetComponent<ButtonSceneChange>() : null;
		if (change != null && !string.IsNullOrEmpty(change.sceneName))
		{
			// The way to the inventory passes through an ad screen whose ad is still due this session.
			SessionData.AdScreenSetup ads = m_gameManager.SessionData.adScreenSetup;
			bool toInventory = change.sceneName == GameConst.SceneNames.INVENTORY_SCREEN;
			m_gameManager.TransitionScene(toInventory && ads.playUnityCloudAd ? GameConst.SceneNames.UNITYCLOUDAD
				: toInventory && ads.playVideo ? GameConst.SceneNames.AD : change.sceneName, false);
		}
	}

	/// <summary>
	/// Messages sent to the screen by name (rules affects, buttons); screens act on the ones they know.
	/// </summary>
	public virtual void ScreenMessageReciever(string message)
	{
	}

	protected virtual void transitionSceneEvent_OnPreTransitionScene()
	{
		m_gameManager.OnPreTransitionScene -= transitionSceneEvent_OnPreTransitionScene;
		m_gameManager.OnTransitionScene -= transitionSceneEvent_OnPostTransitionScene;
	}

	protected virtual void transitionSceneEvent_OnPostTransitionScene()
	{
		m_gameManager.OnTransitionScene -= transitionSceneEvent_OnPostTransitionScene;
	}
}

/// <summary>
/// A UI panel whose child objects are looked up by name; it registers under its object's name for
/// the static GetModule lookup.
/// </summary>
public class ModuleContext : MonoBehaviour
{
	private static Dictionary<string, ModuleContext> s_modules = new Dictionary<string, ModuleContext>();

	public virtual void Awake()
	{
		Initialize();
	}

	/// <summary>
	/// Registers the module; modules set up while still inactive call it themselves.
	/// </summary>
	public void Initialize()
	{
		s_modules[name] = this;
	}

	public static ModuleContext GetModule(string moduleName, bool logIfMissing)
	{
		ModuleContext module;
		if (s_modules.TryGetValue(moduleName, out module) && module != null)
		{
			return module;
		}
		if (logIfMissing)
		{
			Debug.LogError("No module named " + moduleName);
		}
		return null;
	}

	public static T GetModule<T>(string moduleName) where T : Component
	{
		ModuleContext module = GetModule(moduleName, true);
		return module != null ? module.GetComponent<T>() : null;
	}

	/// <summary>
	/// Breadth first, so the nearest object of that name wins; inactive objects are included.
	/// </summary>
	public static GameObject FindChild(Transform root, string childName)
	{
		Queue<Transform> queue = new Queue<Transform>();
		queue.Enqueue(root);
		while (queue.Count > 0)
		{
			Transform t = queue.Dequeue();
			for (int i = 0; i < t.childCount; i++)
			{
				Transform child = t.GetChild(i);
				if (child.name == childName)
				{
					return child.gameObject;
				}
				queue.Enqueue(child);
			}
		}
		return null;
	}

	public GameObject TryGetElement(string elementName)
	{
		return FindChild(transform, elementName);
	}

	public T TryGetElement<T>(string elementName) where T : Component
	{
		GameObject element = TryGetElement(elementName);
		return element != null ? element.GetComponent<T>() : null;
	}

	public GameObject GetElement(string elementName)
	{
		GameObject element = TryGetElement(elementName);
		if (element == null)
		{
			Debug.LogError(name + " has no element " + elementName);
		}
		return element;
	}

	public T GetElement<T>(string elementName) where T : Component
	{
		return GetElement(elementName).GetComponent<T>();
	}

	public T GetElementComponent<T>(string elementName) where T : Component
	{
		return GetElement<T>(elementName);
	}

	public void SetElementActive(string elementName, bool active)
	{
		GetElement(elementName).SetActive(active);
	}

	public void TrySetElementActive(string elementName, bool active)
	{
		GameObject element = TryGetElement(elementName);
		if (element != null)
		{
			element.SetActive(active);
		}
	}

	public ModuleContext GetModuleContext(string elementName)
	{
		return GetElement<ModuleContext>(elementName);
	}

	public SpriteController GetSpriteController(string elementName)
	{
		return GetElement<SpriteController>(elementName);
	}

	public LocaliseLabel GetLocaliseLabel(string elementName)
	{
		return GetElement<LocaliseLabel>(elementName);
	}

	public UICounterDisplay GetUICounterDisplay(string elementName)
	{
		return GetElement<UICounterDisplay>(elementName);
	}

	public UISlider GetSlider(string elementName)
	{
		return GetElement<UISlider>(elementName);
	}

	public void SetAndLocaliseLabel(string elementName, string locID)
	{
		GetElement<LocaliseLabel>(elementName).DoLocaliseLabel(locID);
	}
}
