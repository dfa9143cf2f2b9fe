using System.Collections.Generic;
using System.Collections;
using Rules;
using RulesData;
using System;
using UnityEngine;
using System.Xml.Serialization;
using P31RestKit;

/// <summary>
/// Entity component that owns the EquipmentModule and reports the equipped list to the entity
/// controller after equips.
/// </summary>
public class WargearManager : EntityComponent
{
	private EquipmentModule m_equipment;
	
	/// <summary>
	/// Cached equipment list
	/// Used to revert back to a character's previous equipment
	/// after equipping non-character specific wargear
	/// </summary>
	private string[] m_cachedEquipment;
	
	
	#region PROPERTIES
	public EquipmentModule EquipmentModule { get { return m_equipment; } }
	#endregion
	

	
	protected override void entityEvent_OnInitialize(Hashtable data)
	{
		base.entityEvent_OnInitialize(data);
		
		RulesMixin rules = GetComponent<RulesHandle>().RulesMixin;
		
		Rules.Object objectDef = GetComponent<ObjectDescription>().ObjectDefinitionReference;
		
		// Built from the RulesHandle and ObjectDescription on the same GameObject, so both must be
		// present when initialization runs.
		m_equipment = new EquipmentModule(this.gameObject, rules, objectDef);
	
	}

	protected override void entityEvent_OnReuse(Hashtable data)
	{
		//We don't clear equipment, because the player is re-using the same Wargear
		//UPDATE - Actually we do clear the data, because equipment is initialized in OnInitialize as well
		//	and OnInitialize is getting called on revives through the new entity replace/overwrite data call
	}
	
	
	/// <summary>
	/// Caches the current wargear.
	/// Used when equipping a specific equipment to one item and reverting to previous data for the next
	/// </summary>
	//DEPRECATED
	public void CacheCurrentWargear()
	{
		m_cachedEquipment = m_equipment.GetEquipmentList();
	}
	
	
	/// <summary>
	/// Restores cached wargear from the last time CacheCurrentWargear() was called
	/// </summary>
	//DEPRECATED - Legacy wargear restore
	public void RestoreCachedWargear()
	{
		// Unequips everything current first, so only the cached items stay equipped afterwards.
		string[] currentEquipment = m_equipment.GetEquipmentList();
		foreach (string name in currentEquipment)
		{
			m_equipment.UnEquip(name);	
		}
		//equip new wargear in reverse order
		for (int i = m_cachedEquipment.Length - 1; i >= 0; i--)
		{
			m_equipment.Equip(m_cachedEquipment[i]);	
		}
		
		m_cachedEquipment = null;
	}

	
	/// <summary>
	/// Clears all equipment slots.
	/// </summary>
	public void ClearEquipment()
	{	
		m_equipment.ClearAllSlots();
	
		
	}
	
	
	public void EquipWargear(string wargear)
	{
		m_equipment.Equip(wargear);
		Hashtable equipData = new Hashtable();
		equipData.Add("EQUIPMENT_LIST", m_equipment.GetEquipmentList());
		// The controller gets the whole equipped list, not just the item added.
		m_entityController.OnEquipmentLoad(equipData);

		
	}
	
	public void EquipWargear(string[] wargearNameList)
	{

		foreach (string wargear in wargearNameList)
		{
			m_equipment.Equip(wargear);
		}		
		Hashtable equipData = new Hashtable();
		equipData.Add("EQUIPMENT_LIST", m_equipment.GetEquipmentList());
		m_entityController.OnEquipmentLoad(equipData);


	}


	public void EquipWargear(List<string> wargearNameList)
	{
		foreach (string wargear in wargearNameList)
		{
			m_equipment.Equip(wargear);
		}
		Hashtable equipData = new Hashtable();
		equipData.Add("EQUIPMENT_LIST", m_equipment.GetEquipmentList());
		m_entityController.OnEquipmentLoad(equipData);
	}
	
	
	/// <summary>
	/// Unlike the equip overloads, this sends no equipment list to the entity controller.
	/// </summary>
	public void UnequipWargear(string wargearName)
	{
		m_equipment.UnEquip(wargearName);
	}

	
	
	


}
