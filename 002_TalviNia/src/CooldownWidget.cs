/*
 * Gates an action behind a pending stage and a wall-clock cooldown, showing one of three child
 * state objects and an optional timer label. AttemptInvokeCooldown moves the widget from Available
 * to Processing and raises OnAttemptInvoke. OnInvokeSuccessful and OnInvokeFailed settle the
 * result, and both start the cooldown. Update returns Unavailable to Available once the cooldown
 * ends, and drops Processing back to Available after m_pendingTimeLimit seconds. Times come from
 * DateTime.UtcNow, so they keep running while the game is paused.
 */
using cn.com.rhino.isometric;
using System;
using System.Text;
using UnityEngine;
using Utilities;

public class CooldownWidget : ModuleContext
{
	public enum State
	{
		None,
		Available,
		Unavailable,
		Processing
	}

	private const string AVAILABLE = "AvailableState";

	private const string UNAVAILABLE = "UnavailableState";

	private const string PROCESSING = "ProcessingState";

	private const string TIMER = "Timer";

	public float m_cooldownTime = 1f;

	public float m_pendingTimeLimit = 5f;

	public bool m_attemptInvokeOnAwake;

	/// <summary>
	/// The callbacks start as empty delegates, so they can be invoked without null checks.
	/// </summary>
	public Action OnAttemptInvoke = delegate ()
	{
	};

	public Action OnSuccess = delegate()
	{
	};

	public Action OnFail = delegate ()
	{
	};

	public Action OnFailCooldown = delegate ()
	{
	};

	public Action OnPendingExpired = delegate()
	{
	};

	private DateTime m_pendingTimeStamp;

	/// <summary>
	/// Defaults to DateTime.MinValue, so the elapsed time is huge and a new widget starts outside
	/// its cooldown.
	/// </summary>
	protected DateTime m_cooldownTimeStamp;

	private CooldownWidget.State m_currentState;

	private StringBuilder m_stringBuilder = new StringBuilder(64);

	private UILabel m_timerLabel;

	public CooldownWidget()
	{
	}

	public override void Awake()
	{
		base.Awake();
		GameObject timer = this.TryGetElement(TIMER);
		if (timer != null)
		{
			this.m_timerLabel = timer.GetComponent<UILabel>();
		}
		if (this.InCooldown())
		{
			this.SetState(CooldownWidget.State.Unavailable);
		}
		else
		{
			this.SetState(CooldownWidget.State.Available);
		}
		if (this.m_attemptInvokeOnAwake)
		{
			this.AttemptInvokeCooldown();
		}
	}

    public virtual void Update()
	{
		if (this.m_currentState == CooldownWidget.State.Unavailable && !this.InCooldown())
		{
			this.SetState(CooldownWidget.State.Available);
		}
		// With the default 5 s limit, a widget still Processing 5 s after the attempt expires.
		// Expiry leaves the cooldown stamp untouched.
		if (this.m_currentState == CooldownWidget.State.Processing && this.m_pendingTimeLimit - (DateTime.UtcNow - this.m_pendingTimeStamp).TotalSeconds <= 0.0)
		{
			this.OnPendingExpire();
		}
		if (this.m_timerLabel != null && this.m_timerLabel.gameObject.activeInHierarchy)
		{
			// The label is cleared when no cooldown is running.
			string timeText = string.Empty;
			if (this.InCooldown())
			{
				int hours;
				int minutes;
				int seconds;
				int milliseconds;
				TimeHelper.GetTimeFormat(this.GetCooldownTimeRemaining(), out hours, out minutes, out seconds, out milliseconds, out timeText, this.m_stringBuilder);
			}
			this.m_timerLabel.text = timeText;
		}
	}

	private void SetState(CooldownWidget.State state)
	{
		// Skips repeated requests for the current state. m_currentState starts as None, so the
		// first call from Awake always shows a state object.
		if (state == this.m_currentState)
		{
			return;
		}
		this.m_currentState = state;
		this.TrySetElementActive(AVAILABLE, false);
		this.TrySetElementActive(UNAVAILABLE, false);
		this.TrySetElementActive(PROCESSING, false);
		switch (state)
		{
		case CooldownWidget.State.Available:
			this.TrySetElementActive(AVAILABLE, true);
			break;
		case CooldownWidget.State.Unavailable:
			this.TrySetElementActive(UNAVAILABLE, true);
			break;
		case CooldownWidget.State.Processing:
			this.TrySetElementActive(PROCESSING, true);
			break;
		}
	}

	public bool InCooldown()
	{
		return (DateTime.UtcNow - this.m_cooldownTimeStamp).TotalSeconds < this.m_cooldownTime;
	}

	public bool AttemptInvokeCooldown()
	{
		// Fails while an attempt is pending or the cooldown is running, and raises OnFailCooldown
		// instead.
		if (this.m_currentState != CooldownWidget.State.Processing && !this.InCooldown())
		{
			this.SetState(CooldownWidget.State.Processing);
			this.RefreshPendingTime();
			this.OnInvoke();
			return true;
		}
		this.OnInvokeCooldownFailed();
		return false;
	}

	protected virtual void OnInvoke()
	{
		this.OnAttemptInvoke();
	}

	protected virtual void OnInvokeCooldownFailed()
	{
		this.OnFailCooldown();
	}

	protected virtual void OnInvokeSuccessful()
	{
		// A success that arrives after the pending stage has expired or been settled is ignored.
		if (this.m_currentState != CooldownWidget.State.Processing)
		{
			return;
		}
		this.RefreshCooldown();
		this.OnSuccess();
		this.SetState(CooldownWidget.State.Unavailable);
	}

	protected virtual void OnInvokeFailed()
	{
		// A failure still starts the cooldown but shows Available, so AttemptInvokeCooldown keeps
		// failing until m_cooldownTime has passed.
		this.RefreshCooldown();
		this.OnFail();
		this.SetState(CooldownWidget.State.Available);
	}

	protected virtual void OnPendingExpire()
	{
		this.SetState(CooldownWidget.State.Available);
		this.OnPendingExpired();
	}

	private void RefreshCooldown()
	{
		this.SetCooldownTimeStamp(DateTime.UtcNow);
	}

	protected void SetCooldownTimeStamp(DateTime timeStamp)
	{
		this.m_cooldownTimeStamp = timeStamp;
	}

	/// <summary>
	/// Negative once the cooldown has passed; Update formats it only while InCooldown is true.
	/// </summary>
	public double GetCooldownTimeRemaining()
	{
		return this.m_cooldownTime - (DateTime.UtcNow - this.m_cooldownTimeStamp).TotalSeconds;
	}

	private void RefreshPendingTime()
	{
		this.m_pendingTimeStamp = DateTime.UtcNow;
	}
}
