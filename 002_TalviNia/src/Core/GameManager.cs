using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Changes scenes behind the transition wipe, raising OnPreTransitionScene before and
/// OnTransitionScene after each load, and remembers the scene it came from. The saved and session
/// data it owns are in GameManagerData.cs.
/// </summary>
public partial class GameManager : Singleton<GameManager>
{
	public const string SPLASH_SCENE = "SplashScreen";

	public class DebugFlags
	{
		public bool debugSkipTutorial;
		public bool debugOneButtonMode;
		public bool debugRulesLogging;
		public string debugTutorialStep;
		public string debugEventsOfCharacter;
	}

	public DebugFlags Debug = new DebugFlags();

	public string lastSceneName = string.Empty;

	public bool ifnewshow;

	public GameObject TransitionWipe;

	public event Action OnPreTransitionScene;

	public event Action OnTransitionScene;

	private bool m_signalledLevelLoads;

	private bool m_loading;

	private int m_transitions;

	public void UseTransitionWipe(string name, string folder)
	{
		GameObject prefab = Singleton<AssetManager>.Instance.GetAsset(name, folder) as GameObject;
		if (prefab != null)
		{
			TransitionWipe = (GameObject)Instantiate(prefab);
			DontDestroyOnLoad(TransitionWipe);
		}
	}

	/// <summary>
	/// From here on a load waits until the wipe reports the screen covered. Boot is then done, so
	/// the first screen (the splash) is loaded.
	/// </summary>
	public void EnableSignalledLevelLoads()
	{
		m_signalledLevelLoads = true;
		TransitionScene(SPLASH_SCENE, true);
	}

	/// <summary>
	/// Loads on a later frame, so the caller's frame finishes first; skipWipe loads without the
	/// wipe.
	/// </summary>
	public void TransitionScene(string sceneName, bool skipWipe = false)
	{
		StartCoroutine(Transition(sceneName, skipWipe));
	}

	public void TransitionToPreviousScene(bool skipWipe)
	{
		TransitionScene(lastSceneName, skipWipe);
	}

	private IEnumerator Transition(string sceneName, bool skipWipe)
	{
		int transition = ++m_transitions;
		if (OnPreTransitionScene != null)
		{
			OnPreTransitionScene();
		}
		TransitionMonitor monitor = (TransitionWipe != null && !skipWipe) ? TransitionWipe.GetComponent<TransitionMonitor>() : null;
		if (monitor != null && monitor.TransitionsEnabled)
		{
			monitor.Cover();
			while (m_signalledLevelLoads && !monitor.IsCovered())
			{
				yield return null;
			}
		}
		else
		{
			monitor = null;
			yield return null;
		}
		lastSceneName = Application.loadedLevelName;
		m_loading = true;
		Application.LoadLevel(sceneName);
		yield return null;
		yield return null;
		SceneLoaded();
		// A newer transition may already be covering (a screen leaving from its Start): leave its wipe alone.
		if (monitor != null && transition == m_transitions)
		{
			monitor.SceneLoaded();
		}
	}

	/// <summary>
	/// Raises OnTransitionScene once per load: from the new scene's screen as it wakes (before any
	/// Start runs), else a frame after the load.
	/// </summary>
	public void SceneLoaded()
	{
		if (m_loading)
		{
			m_loading = false;
			if (OnTransitionScene != null)
			{
				OnTransitionScene();
			}
		}
	}
}

/// <summary>
/// Sits on the wipe object: covers the screen over coverFrames frames before a load and uncovers
/// after it, or, after UseManualStartEnterTrigger, only when the next scene calls StartEnter.
/// </summary>
public class TransitionMonitor : MonoBehaviour
{
	public bool TransitionsEnabled;

	public GameObject wipe;

	public int coverFrames = 3;

	private int m_framesToCover = -1;

	private bool m_manualEnter;

	public void UseManualStartEnterTrigger()
	{
		m_manualEnter = true;
	}

	public void Cover()
	{
		m_framesToCover = coverFrames;
		if (wipe != null)
		{
			wipe.SetActive(true);
		}
	}

	public bool IsCovered()
	{
		return m_framesToCover == 0;
	}

	public void Update()
	{
		if (m_framesToCover > 0)
		{
			m_framesToCover--;
		}
	}

	public void SceneLoaded()
	{
		if (!m_manualEnter)
		{
			StartEnter();
		}
	}

	public void StartEnter()
	{
		m_manualEnter = false;
		m_framesToCover = -1;
		if (wipe != null)
		{
			wipe.SetActive(false);
		}
	}
}
