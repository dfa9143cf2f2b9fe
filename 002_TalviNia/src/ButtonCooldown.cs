/*
 * Blocks repeat clicks on an NGUI button for a short time after each click. Start hooks the click
 * event so each click restarts the counter, and Update counts it down in seconds or in frames.
 * LateUpdate turns off the button message, the generic callback and the collider while the
 * cooldown runs, and turns them back on afterwards.
 */
using UnityEngine;

public class ButtonCooldown : MonoBehaviour
{
	public ButtonCooldown.CooldownType m_cooldownType;

	/// <summary>
	/// Counts seconds for Time and frames for Frames. With Frames, the default 0.25 ends after one
	/// Update, because each frame subtracts 1.
	/// </summary>
	public float m_cooldown = 0.25f;

	private float m_cooldownCounter;

	public bool m_startInCooldown;

	private Collider m_collider;

	private UIButtonMessage m_uiButtonMessage;

	private GenericButtonCallback m_genericButton;

	private bool m_cooldownEnabled;

	public void Start()
	{
		UIEventListener.Get(gameObject).onClick += new UIEventListener.VoidDelegate(this.InvokeCooldown);
		this.m_uiButtonMessage = GetComponent<UIButtonMessage>();
		this.m_genericButton = GetComponent<GenericButtonCallback>();	
		this.m_collider = GetComponent<Collider>();
		if (this.m_startInCooldown)
		{
			this.InvokeCooldown(null);
		}
	}
	public void OnEnable()
	{
		// Re-enabling clears the flag, so the button works again unless m_startInCooldown restarts
		// the counter. Any leftover counter sets the flag again on the next Update.
		this.m_cooldownEnabled = false;
		if (this.m_startInCooldown)
		{
			this.InvokeCooldown(null);
		}
	}

	public void Update()
	{
		if (this.m_cooldownCounter > 0f)
		{
			switch (this.m_cooldownType)
			{
			case ButtonCooldown.CooldownType.Time:
				this.m_cooldownCounter -= Time.deltaTime;
				break;
			case ButtonCooldown.CooldownType.Frames:
				this.m_cooldownCounter -= 1f;
				break;
			}
			this.m_cooldownEnabled = ( this.m_cooldownCounter > 0f );
		}
	}

	public void LateUpdate()
	{
		if (this.m_uiButtonMessage != null)
		{
			this.m_uiButtonMessage.enabled = !this.m_cooldownEnabled;
		}
		if (this.m_genericButton != null)
		{
			this.m_genericButton.enabled = !this.m_cooldownEnabled;
		}
		if (this.m_collider != null)
		{
			this.m_collider.enabled = !this.m_cooldownEnabled;
		}
	}

	public void InvokeCooldown(GameObject source)
	{
		this.m_cooldownCounter = this.m_cooldown;
		this.m_cooldownEnabled = true;
	}

	public enum CooldownType
	{
		Time,
		Frames
	}
}
