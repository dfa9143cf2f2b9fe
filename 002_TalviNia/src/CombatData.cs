/*
 * Tracks an entity's combat state: health, allegiance, level, experience and kills. When the
 * entity is reused, its stats are reloaded from the object definition, its statuses are applied
 * and its health is refilled; when it is recycled, its allegiance becomes all bits set. Damage
 * runs through TakeDamage, which applies armor and charges one penetration to the source, and then
 * Die. Die passes experience and a kill to the killer and up its creator chain, raises OnDeath and
 * may recycle the entity. Levels scale maximum health while keeping the current health percentage.
 */
using System.Collections;
using Rules;

public class CombatData : EntityComponent
{
	private		bool			m_resetOnDeath			= false;
	private		bool			m_isAlive				= true;
	public    	float			m_maxHealthPoints		= 100f;
	public		float			m_healthLevel			= 0;
	private 	float			m_healthPoints			= 0f;
	private		uint			m_allegience 			= 0;
	private		int				m_penetration			= -1;	// The number of times the target can be penetrated before it dies
	public 		int				m_level					= 0;
	public 		float			m_exp					= 0f;
	public 		bool    		TakesDamage  			= true;
	public		UnityEngine.GameObject healthBar;
	public 		int 			kills 					= 0;

	public uint Allegiance
	{
		get { return m_allegience; }
	}
	
	public bool IsAlive
	{
		get { return m_isAlive; }
	}

	public float MaxHitpoints
	{
		get { return m_maxHealthPoints; }
	}

	public bool IsPlayerCharacter
	{
		get { 
			// An entity counts as the player if it carries GameplayInputHandler itself or if its
			// direct creator does; only one creator level is checked.
			GameplayInputHandler gameplayInputHandler = gameObject.GetComponent<GameplayInputHandler>();

			if ( gameplayInputHandler != null)
			{
				return true;
			}
			ObjectDescription objectDescription = GetComponent<ObjectDescription>();
			UnityEngine.GameObject creator = objectDescription.Creator;
			if (creator != null)
			{
				return (creator.GetComponent<GameplayInputHandler>() && creator != null);
			}
			
			return false;
		}
	}
	
	public float CurrentHealthPercent
	{
		// A ratio from 0 to 1, not a percentage: 30 of 120 points gives 0.25.
		get { return m_healthPoints/m_maxHealthPoints; }
	}
	
	public delegate void CombatDataEvent();
	
	protected override void entityEvent_OnInitialize(Hashtable data)
	{
		base.entityEvent_OnInitialize(data);

		m_entityController.OnEnterCollision += new EntityController.EntityEventHandler(entityEvent_OnEnterCollision);
	}
	protected override void entityEvent_OnReuse(Hashtable data)
	{
		m_maxHealthPoints   	= m_objectDefinition.health;
		m_healthLevel			= m_objectDefinition.healthLevel;
		m_resetOnDeath			= m_objectDefinition.resetOnDeath;
		m_penetration			= m_objectDefinition.penetration;	// Number of times that this entity can be penetrated before it dies
		// LevelSet runs while health still holds its old value, so it only rescales; the refill
		// below then sets health to the new maximum.
		LevelSet(m_objectDefinition.level);
		
		SetAllegiance(gameObject.GetComponent<ObjectDescription>().Allegiance);
		
		var rules = RulesManager.Instance().callbacks.GetRulesMixin(gameObject);

		foreach (Status s in m_objectDefinition.statusList)
		{
			// Each status of the definition is applied with this object as both source and target.
			rules.AddStatus(s, gameObject, gameObject);
		}

		m_healthPoints		= m_maxHealthPoints;
		m_isAlive		= true;
	}

	protected override void entityEvent_OnRecycle(Hashtable data)
	{
		uint noAllegiance = 0;
		// ~0 sets every bit, so the allegiance becomes uint.MaxValue, which is 4294967295.
		noAllegiance |= ~(noAllegiance);
		SetAllegiance(noAllegiance);
	}
		
	public void TakeDamage(float damage, UnityEngine.GameObject damageSource)
	{
		if (m_isAlive)
		{
			CombatData sourceCombatData		= damageSource.GetComponent<CombatData>();

			var rules = RulesSystemCallbacks.Instance.GetRulesMixin(gameObject);
			
			// Protection is armor minus armor piercing, floored at 0. For example, damage 30 with
			// armor 10 and piercing 4 gives protection 6 and 24 damage.
			float protectionValue	= rules.GetModifier(Rules.ModifierType.Armor);
			protectionValue 		-= (rules.GetModifier(Rules.ModifierType.ArmorPiercing));
			if (protectionValue < 0)
			{
				protectionValue = 0f;
			}
				
			float actualDamage		= damage-protectionValue;
			
			// A hit fully absorbed by armor, or a hit on an entity with TakesDamage off, changes
			// nothing and uses none of the source's penetration.
			if (actualDamage > 0 && TakesDamage)
			{
				m_healthPoints -= actualDamage;
			
				if (m_healthPoints < 0)
				{
					m_healthPoints = 0;
				}
			
				// Each hit that lands costs the damage source one penetration, which can make the
				// source die itself.
				sourceCombatData.InvokePenetration(gameObject);
			
				if (m_healthPoints == 0)
				{
					Die(damageSource);
				}
			}
		}
	}
	
	public void Die(UnityEngine.GameObject killer)
	{
		if (m_isAlive)
		{
			Hashtable deathData		= new Hashtable();
			deathData.Add(EntityEventData.ENTITY_DATA_KILLER, killer);
				
			if (killer == null)
			{
				// A null killer throws. A self-inflicted death passes this object as the killer,
				// and that skips the rewards.
				throw new System.Exception(gameObject.name + " Died without a killer - this should be impossible");
			}
	
			if (killer != gameObject)
			{
				CombatData killerData			= killer.GetComponent<CombatData>();

				float totalValue				= RulesSystemCallbacks.Instance.GetTotalValueFromTarget(gameObject);
				
				// Experience is the rules system's total value for this entity times the
				// definition's reward ratio, e.g. 40 × 0.5 = 20.
				float expEarned					= totalValue * m_objectDefinition.expRewardValueRatio;

				killerData.AwardExp(expEarned);
				killerData.AwardKill();
				//add score!
				
				if (killerData.IsPlayerCharacter)
				{
					Singleton<Scores>.Instance.AddScorePoints(100);
				}
			}
						
			// OnDeath is raised before the optional recycle, which destroys the object.
			m_entityController.OnDeath(deathData);
				
			if (m_resetOnDeath)
			{
				Singleton<EntityObjectManager>.Instance.Recycle(gameObject);
			}
		}
			
		// This is set on every call, so any later Die or TakeDamage on this entity does nothing.
		m_isAlive = false;
	}
	
	public void Heal(float heal, UnityEngine.GameObject healSource)
	{
		m_healthPoints += heal;
		if (m_healthPoints > m_maxHealthPoints)
		{
			m_healthPoints = m_maxHealthPoints;
		}
	}
	
	public void SetAllegiance(uint allegiance)
	{
		m_allegience = allegiance;
	}
	
	public void InvokePenetration(UnityEngine.GameObject target)
	{
		// If this entity has penetration, decrement the number of times it can be penetrated.
		if (m_penetration != -1)
		{
			m_penetration --;
			
			// A value of -1 means unlimited. Otherwise a count of 2 lets three hits land; the
			// third drives it to -1 and kills this entity with itself as killer.
			if (m_penetration < 0)
			{
				Die(gameObject);
			}
		}
	}
	
	public void LevelSet(int level)
	{
		m_level	= level;
		// Zero health is treated as full so the ratio is 1. With base health 100, healthLevel 0.1,
		// 50 of 100 points and level 2, the maximum becomes 100 + 100×2×0.1 = 120 and health
		// becomes 60.
		if (m_healthPoints == 0.0f)
		{
			m_healthPoints = m_maxHealthPoints;
		}
		float currentHPPercent = m_healthPoints/m_maxHealthPoints;
		
		m_maxHealthPoints	= m_objectDefinition.health + (m_objectDefinition.health * m_level * m_objectDefinition.healthLevel);
		
		m_healthPoints		= m_maxHealthPoints*currentHPPercent;
	}

	public void LevelUp(int levelChange)
	{
		LevelSet(m_level + levelChange);
		
		m_entityController.OnLevelUp(null);
	}
	
	// reward the player for being well... a player!
	// -- take the exp and allocate it to the level
	// -- more exp = bigger boost to strength
	internal void AwardExp(float expEarned)
	{
		// experience is also passed on to the creator of this entity
		UnityEngine.GameObject tempCreator = GetComponent<ObjectDescription>().Creator;

		// The whole amount first goes to the creator, and from there up the creator chain, before
		// this entity gains it.
		if (tempCreator != null)
		{
			if (tempCreator.GetComponent<CombatData>())
			{
				tempCreator.GetComponent<CombatData>().AwardExp(expEarned);
			}
		}
		
		m_exp						+= expEarned;
		
		// The threshold grows with level: expForLevel × (1 + expLevelModifier × level).
		float levelBound			= m_objectDefinition.expForLevel
									+ m_objectDefinition.expForLevel * m_objectDefinition.expLevelModifier * m_level;
								
		// Several levels can be gained at once. With expForLevel 100, modifier 0.5 and level 0,
		// earning 250 reaches level 1 at bound 100 (150 left), then level 2 at bound 150 (0 left),
		// then stops at bound 200.
		while (m_exp >= levelBound)
		{
			LevelUp(1);
			m_exp					-= levelBound;
			
			levelBound				= m_objectDefinition.expForLevel
									+ m_objectDefinition.expForLevel * m_objectDefinition.expLevelModifier * m_level;
		}
		
		m_entityController.OnExpEarned(null);
	}

	internal void AwardKill(int killValue = 1)
	{
		UnityEngine.GameObject tempCreator = GetComponent<ObjectDescription>().Creator;
		
		// Kills, like experience, are also credited up the creator chain.
		if (tempCreator != null)
		{
			if (tempCreator.GetComponent<CombatData>())
			{
				tempCreator.GetComponent<CombatData>().AwardKill(killValue);
			}
		}
	
		kills += killValue;
	}
	
	private void entityEvent_OnEnterCollision(Hashtable data)
	{
	}
}
