using System.Text;
using UnityEngine;

/// <summary>
/// The race HUD: named elements (Ullr, Time, Countdown, WinBanner, LoseBanner), the race clock of
/// the main player on the Time label, the results banner and the rewind button (OnRewind, which
/// spends a rewind boost, "rw").
/// </summary>
public class PlayerHUD : ModuleContext
{
	public static PlayerHUD instance;

	private StringBuilder m_builder = new StringBuilder();

	public override void Awake()
	{
		base.Awake();
		instance = this;
	}

	public void ShowResultsBanner(bool win)
	{
		SetElementActive(win ? "WinBanner" : "LoseBanner", true);
	}

	/// <summary>
	/// Shows a countdown text, or hides the countdown for null.
	/// </summary>
	public void ShowCountdown(string text)
	{
		UILabel label = TryGetElement<UILabel>("Countdown");
		if (label != null)
		{
			label.gameObject.SetActive(text != null);
			label.text = text ?? "";
		}
	}

	public void OnRewind()
	{
		PlayerData.Boost rewinds = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.boosts["rw"];
		if (rewinds.Num > 0)
		{
			rewinds.Num--;
			Singleton<LevelManager>.Instance.MainPlayer.GetComponent<GameplayLogicHandler>().RewindToCheckpoint(new string[] { "3", "2", "1" });
		}
	}

	public void Update()
	{
		UILabel time = TryGetElement<UILabel>("Time");
		if (time != null && Singleton<LevelManager>.Exists && Singleton<LevelManager>.Instance.MainPlayer != null)
		{
			int hours, minutes, seconds, milliseconds;
			string timeText;
			Utilities.TimeHelper.GetTimeFormat(Singleton<LevelManager>.Instance.MainPlayer.GetComponent<GameplayStatTracker>().GetTimeScore(), out hours, out minutes, out seconds, out milliseconds, out timeText, m_builder);
			time.text = timeText;
		}
	}
}

/// <summary>
/// Shows its strings one a second on the HUD countdown, then tells the object to notify
/// (TimerComplete message and rules event "timer_complete") and removes itself.
/// </summary>
public class OnScreenTimer : MonoBehaviour
{
	private string[] m_strings = new string[0];
	private GameObject m_notify;
	private float m_elapsed;

	public void SetTimerStrings(string[] strings)
	{
		m_strings = strings;
	}

	public void SetObjectToNotifyOnTimerCompletion(GameObject target)
	{
		m_notify = target;
	}

	public void Update()
	{
		int shown = (int)m_elapsed;
		m_elapsed += Time.deltaTime;
		if (shown < m_strings.Length)
		{
			if (PlayerHUD.instance != null)
			{
				PlayerHUD.instance.ShowCountdown(m_strings[shown]);
			}
			return;
		}
		if (PlayerHUD.instance != null)
		{
			PlayerHUD.instance.ShowCountdown(null);
		}
		if (m_notify != null)
		{
			m_notify.SendMessage("TimerComplete", SendMessageOptions.DontRequireReceiver);
			RulesHandle rules = m_notify.GetComponent<RulesHandle>();
			if (rules != null)
			{
				rules.FireEvent("timer_complete");
			}
		}
		Destroy(this);
	}
}

/// <summary>
/// Keeps its object at the target's position.
/// </summary>
public class FollowTarget : MonoBehaviour
{
	public Transform m_target;

	public void LateUpdate()
	{
		if (m_target != null)
		{
			transform.position = m_target.position;
		}
	}
}

/// <summary>
/// Editor text label at a point; nothing is drawn outside the editor.
/// </summary>
public static class TextGizmo
{
	public static void Draw(Vector3 position, string text)
	{
	}
}
