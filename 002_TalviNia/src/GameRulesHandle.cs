/*
 * Turns the input and level events of an EntityController on the same GameObject into named rule
 * events, so rule files can react to taps, releases, landing and level start. Handlers are
 * attached in Start, and only if that object has an EntityController; each handler then forwards
 * its event through the RulesHandle base with this object as the source.
 */
using System;
using System.Collections;
using Rules;

public sealed class GameRulesHandle : RulesHandle
{
	public void Start()
	{
		EntityController entityController = gameObject.GetComponent<EntityController>();
		if (entityController != null)
		{
			entityController.OnTapForAction += OnTapForAction;
			entityController.OnTapForActionLeft += OnTapForActionLeft;
			entityController.OnTapForActionRight += OnTapForActionRight;
			entityController.OnReleaseForAction += OnReleaseForAction;
			entityController.OnStartLevel += OnStartLevel;
			entityController.OnTapForStart += OnTapForStart;
			entityController.OnLanding += OnLand;
		}
	}

	public void OnTapForStart(Hashtable data)
	{
		FireEvent("tap_start", gameObject);
		// Only the player's own start leads the tutorial on; a ghost replays its start through here too.
		if (gameObject == Singleton<LevelManager>.Instance.MainPlayer)
		{
			Tutorial.TutorialManager.TrySendEvent("tap_start");
		}
	}

	public void OnStartLevel(Hashtable data)
	{
		// Goes straight to the rules mixin with a null argument rather than through FireEvent.
		m_rulesMixin.OnEvent("level_start", gameObject, gameObject, null);
	}

	public void OnTapForAction(Hashtable data)
	{
		// Passes the debug one-button flag as a number argument: 1 when on, 0 when off.
		FireEventWithArg("tap_action", gameObject, gameObject, "oneButtonMode", Convert.ToSingle(Singleton<GameManager>.Instance.Debug.debugOneButtonMode));
	}

	public void OnTapForActionLeft(Hashtable data)
	{
		FireEvent("tap_action_left", gameObject);
	}

	public void OnTapForActionRight(Hashtable data)
	{
		FireEvent("tap_action_right", gameObject);
	}

	public void OnReleaseForAction(Hashtable data)
	{
		FireEvent("release_action", gameObject);
	}

	public void OnLand(Hashtable data)
	{
		FireEvent("landing", gameObject);
	}
}
