/*
 * Computes a racer's normalized performance stats from its gear. RefreshGear equips gear either
 * from a ghost's recorded gear list or, for the main player, from the inventory screen's player
 * object. It then reads modifiers from the rules mixin, applies the wax/Ullr speed boost, and
 * scales each value by 1/100, clamped to 0..1. Awake must run first to cache the mixin.
 */
using UnityEngine;
using System.Collections.Generic;

public class GearTracker : MonoBehaviour
{
	/// <summary>
	/// Each of these holds a value in 0..1 after RefreshGear.
	/// </summary>
	public float								m_topSpeed;
	public float								m_turnAcceleration;
	public float								m_jumpAcceleration;
	public float								m_turnAssist;
	public float								m_jumpAssist;
	
	private Rules.RulesMixin					m_mixin;

	private void Awake()
	{
		m_mixin = gameObject.GetComponent<RulesHandle>().RulesMixin;
	}

	private void SwapInUllrHelmet()
	{

	}
	
	public void RefreshGear(GhostCreator gc = null)
	{
		WargearManager gearmanager = gameObject.GetComponent<WargearManager>();
		List<Rules.GameTuningData> gtd = Rules.RulesManager.Instance().GetAllOfType<Rules.GameTuningData>();
		bool usingUllr = false;
		bool usingWax = false;

		// A ghost takes priority; otherwise only the main player gets equipment from inventory.
		// Any other racer keeps its current gear with boosts off, and its stats are still
		// recomputed.
		if( gc != null )
		{
			if(gc.GetBoosts() != null)
			{
				usingWax = gc.GetBoosts().Contains("w");
				usingUllr = gc.GetBoosts().Contains("u");
			}
			gearmanager.EquipWargear(gc.GetGear());
		}
		else if(gameObject == Singleton<LevelManager>.Instance.MainPlayer)
		{
			usingWax = Singleton<GameManager>.Instance.SessionData.raceSetupData.usingWax;
			usingUllr = Singleton<GameManager>.Instance.SessionData.raceSetupData.usingUllr;
			GameObject go = Singleton<GameManager>.Instance.SessionData.InventoryPlayerObject;
			WargearManager gm = go.GetComponent<WargearManager>();
			// The inventory preview object is deactivated, and its equipment list is copied before
			// being equipped on this racer.
			go.SetActive(false);
			List<string> equipment = new List<string>(gm.EquipmentModule.GetEquipmentList());
			gearmanager.EquipWargear(equipment);
		}
		
		// Speed is read before Ullr is equipped. For example, a modifier of 80 plus a waxBoostVal
		// of 15 gives 95, which becomes 0.95; 120 would clamp to 1.0.
		float topSpeed = System.Convert.ToSingle(m_mixin.GetModifier(Rules.ModifierType.TopSpeed));
		if( usingUllr == true )
		{
			GameplayLogicHandler logic = gameObject.GetComponent<GameplayLogicHandler>();
			// Uses the first GameTuningData record, so at least one must exist in the rules.
			logic.PerfectRunBoosts = gtd[0].gameplayData.numUllrsPerRace;
		}
		
		if( usingWax == true || usingUllr == true)
		{
			topSpeed+= gtd[0].gameplayData.waxBoostVal;
		}
		m_topSpeed = Mathf.Clamp(topSpeed/100.0f, 0.0f, 1.0f);
		m_turnAcceleration = Mathf.Clamp(System.Convert.ToSingle(m_mixin.GetModifier(Rules.ModifierType.TurnAcceleration))/100.0f, 0.0f, 1.0f);
		m_jumpAcceleration = Mathf.Clamp(System.Convert.ToSingle(m_mixin.GetModifier(Rules.ModifierType.JumpAcceleration))/100.0f,0.0f, 1.0f);
		m_turnAssist = Mathf.Clamp(System.Convert.ToSingle(m_mixin.GetModifier(Rules.ModifierType.TurnAssist))/100.0f,0.0f, 1.0f);
		m_jumpAssist = Mathf.Clamp(System.Convert.ToSingle(m_mixin.GetModifier(Rules.ModifierType.JumpAssist))/100.0f,0.0f, 1.0f);
		
		if(usingUllr)
		{
			// Equipped after the stats are computed, so Ullr's own modifiers do not affect the
			// values set in this call.
			gearmanager.EquipWargear("Ullr");
		}
	}

}
