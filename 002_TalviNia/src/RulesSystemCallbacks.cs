/*
 * Connects the Rules engine's game callback interface to Unity game objects and the game's manager
 * singletons. Init builds the single instance once and hands it to the RulesManager. It then
 * registers the affect, search, condition, ease and sound-alter tables, selects English and keeps
 * the include list read from Data/files.xml. The Instance and RulesManager properties both call
 * Init first, so either one can be the first access. The engine then calls back into
 * TriggerAffect, SpawnObject and the status hooks, which pass work on to animation, VFX, audio,
 * camera and popups, while the nested classes supply game-specific searches and conditions.
 */
using System;
using System.Collections.Generic;

public class RulesSystemCallbacks : Rules.IGameCallbacks
{
	/// <summary>
	/// Fallback source object that SpawnObject and TriggerAffect use when a rule passes a null
	/// source; GetDummySourceObj returns it as it stands.
	/// </summary>
	UnityEngine.GameObject dummySourceObj;
	/// <summary>
	/// Non-null once Init has run, and that is the test Init uses to skip setup on later calls.
	/// </summary>
	private static RulesSystemCallbacks _instance;
	/// <summary>
	/// Include entries read from Data/files.xml during the first Init; null until then, and
	/// replaced only by that first Init.
	/// </summary>
	public static List<Rules.IncludeFile> rulesIncludeFilesToProcess = null;
	private UnityEngine.GameObject GetDummySourceObj()
	{
		if (dummySourceObj == null)
		{
		}
		return dummySourceObj;
    }
    /// <summary>
    /// Safe to call any number of times: only the first call does setup, and every call ends by
    /// calling GetDummySourceObj.
    /// </summary>
    public static void Init()
    {
        if (_instance == null)
        {
            _instance = new RulesSystemCallbacks();
            // RulesManager.Init must run before the Instance() calls below, since each of them
            // sets a property on the manager this call prepares.
            Rules.RulesManager.Init(_instance);

            // register callbacks
			Rules.RulesManager.Instance().RulesAffectCallbacks = new Rules.CallbackableTable<Rules.IAffectCallback>(RulesAffectCallbacks.Get());
            // Search and condition tables each get a list built fresh by Get(), with the engine's
            // common callbacks first and this game's callbacks after them.
            Rules.RulesManager.Instance().SearchCallbacks = new Rules.CallbackableTable<Rules.ISearchCallback>(RulesSystemCallbacks.SearchCallbacks.Get());
            Rules.RulesManager.Instance().ConditionCallbacks = new Rules.CallbackableTable<Rules.IConditionCallback>(RulesSystemCallbacks.ConditionCallbacks.Get());
			Rules.RulesManager.Instance().EaseFunctionCallbacks = new Rules.EaseLibrary();
			// Registers the sound-alter type names so that rule data can refer to alter types by
			// name.
			Rules.RulesManager.Instance().SoundAlterCallbackNames = Audio.SoundAlterInstance.SoundAlterTypes.GetTypeNameList();

			TalviNia.LocManager.Instance.SelectLanguage(TalviNia.LanguageCode.EN);

			// Reads the file through the manager just configured; only its includes list is kept,
			// in the static field above.
			var loc = Rules.RulesManager.Instance().ReadXMLFile("Data/files.xml");
			rulesIncludeFilesToProcess = loc.includes;
		}

		_instance.GetDummySourceObj();
    }

    /// <summary>
    /// Calling Init on every read means the first access of Instance sets up the whole rules
    /// system.
    /// </summary>
    public static RulesSystemCallbacks Instance
    {
        get
        {
            Init();
            return _instance;
        }
    }

    /// <summary>
    /// Same lazy setup as Instance, but it hands back the engine's manager so callers never see it
    /// uninitialized.
    /// </summary>
    public static Rules.RulesManager RulesManager {
        get
        {
            Init();
            return Rules.RulesManager.Instance();
        }
    }

    /// <summary>
    /// No creator is tracked; every target gives null.
    /// </summary>
    public object GetCreator(object target)
    {
        return null;
    }

    /// <summary>
    /// Gives the GameObject's name, or an empty string for null or non-GameObject targets. A
    /// destroyed Unity object still passes the type test but compares equal to null through Unity's
    /// == overload, so it also gives the empty string.
    /// </summary>
    public string GetDebugName(object target)
    {
        if (target != null)
        {
            if (target is UnityEngine.GameObject)
            {
                UnityEngine.GameObject targetGo = ((UnityEngine.GameObject)target);
                if (targetGo != null)
                {
                    return targetGo.name;
                }
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Name lookup is not served here; every call gives null.
    /// </summary>
    public object GetGameObjectByName(object source, string name)
    {
        return null;
    }

	/// <summary>
	/// Scans every node of the current campaign. For the first mission in a node whose name
	/// matches, it reads that node's saved results and treats the mission as complete when
	/// ratingAchieved is above the mission's index. For example, a mission at index 1 counts once
	/// the rating is 2 or more. The break ends only that node's mission loop, and a true result is
	/// never reset by later nodes.
	/// </summary>
	public bool IsMissionComplete(object target, string name)
	{		
		bool found = false;

		foreach(var node in GameManager.Instance.SessionData.currentCampaign.nodeList)
		{
			for(int i = 0; i < node.missionList.Count; i++)
			{
				if(node.missionList[i].name.Equals(name))
				{
					LevelResultsStats stats = GameManager.Instance.SavedData.LevelResults[node.id];
					if(stats.ratingAchieved > i)
					{
						found = true;
					}
					break;
				}
			}
		}

		return found;
	}

    /// <summary>
    /// Non-GameObject or null inputs are logged as errors and treated as ENEMY. An object is always
    /// an ally of itself.
    /// </summary>
    public Rules.RelationshipType GetRelationship(object source, object target)
    {
        UnityEngine.GameObject s = (source as UnityEngine.GameObject);
        UnityEngine.GameObject t = (target as UnityEngine.GameObject);

        if (s == null || t == null)
        {
            Error("<!> Source or target objects are null");
            return Rules.RelationshipType.ENEMY;
        }

        if (s == t)
        {
            return Rules.RelationshipType.ALLY;
        }
       
        CombatData sData = s.GetComponent<CombatData>();
        CombatData tData = t.GetComponent<CombatData>();

        // If either side lacks CombatData, the relation falls through to ENEMY.
        if (sData != null && tData != null)
		{
			uint sAllegiance = sData.Allegiance;
			uint tAllegiance = tData.Allegiance;
			// Allegiance is a bitmask, and sharing any bit makes an ally. For example, 0b0011 &
			// 0b0110 = 0b0010 gives ALLY, while 0b0001 & 0b0100 = 0 gives ENEMY.
			if((sAllegiance & tAllegiance) != 0)
			{
				return Rules.RelationshipType.ALLY;
			}
        }

        return Rules.RelationshipType.ENEMY;
    }

    public void Log(string s)
    {
		// Rule log lines appear only while the debug flag is on; Error below always logs.
		if(GameManager.Instance.Debug.debugRulesLogging)
		{
			UnityEngine.Debug.Log("<!> RULES MANAGER - " + s);
		}
    }

    public void Error(string s)
    {
        UnityEngine.Debug.LogError("RULES ERROR: " + s);
    }




    /// <summary>
    /// Power and max health are not supplied here; both return 0 for every target.
    /// </summary>
    public float GetPower(object target)
    {
        return 0.0f;
    }

    public float GetMaxHealth(object target)
    {
        return 0.0f;
    }

	/// <summary>
	/// Value is the base value plus level scaling, value + value*valueLevel*level. For example,
	/// value 10, valueLevel 0.5 and level 4 give 10 + 20 = 30. Each equipped item then adds its own
	/// value, scaled by its own level in the same way. The target must be a GameObject with
	/// CombatData, ObjectDescription and WargearManager, or a NullReferenceException is thrown.
	/// </summary>
	public float GetTotalValueFromTarget(object target)
	{
		float rating = 0.0f;
		UnityEngine.GameObject targetGameObject = target as UnityEngine.GameObject;
		CombatData cd = targetGameObject.GetComponent<CombatData>();

		Rules.Object baseStats = (targetGameObject.GetComponent<ObjectDescription>()).ObjectDefinitionReference;
		Rules.EquipmentModule myGear = (targetGameObject.GetComponent<WargearManager>()).EquipmentModule;
		rating += baseStats.value + baseStats.value*baseStats.valueLevel*cd.m_level;

		foreach(string itemName in myGear.GetEquipmentList())
		{		
			Rules.Wargear item = Rules.RulesManager.Instance().GetByName<Rules.Wargear>(itemName, true);
			rating += item.value + item.value * item.valueLevel * item.level;
		}
			
		return rating;
	}

    /// <summary>
    /// A non-GameObject target makes the cast null and throws NullReferenceException.
    /// </summary>
    public string GetObjectName(object target)
    {
        return ((target as UnityEngine.GameObject).name);
    }

    /// <summary>
    /// Level is not supplied here; every target gives 0.
    /// </summary>
    public int GetLevel(object target)
    {
        return 0;
    }

	/// <summary>
	/// Counts exact, case-sensitive matches in the equipment list, so duplicates each count. For
	/// example, [sword, shield, sword] with name sword gives 2.
	/// </summary>
	public int GetNumberAquired(object target, string name)
	{
		WargearManager wg = (target as UnityEngine.GameObject).GetComponent<WargearManager>();		
		int count = 0;
		foreach(string item in wg.EquipmentModule.GetEquipmentList())
		{
			if(item == name)
			{
				count++;
			}
		}

		return count;
	}

	/// <summary>
	/// A null target gives null; any other target must be a GameObject carrying ObjectDescription.
	/// </summary>
	public Rules.Object GetObjectDefinition(object target)
	{
		if(target == null)
			return null;

		var d = (target as UnityEngine.GameObject).GetComponent<ObjectDescription>();
        return d.ObjectDefinitionReference;
	}

	/// <summary>
	/// No instance controller is supplied; the result is always null.
	/// </summary>
	public object GetInstanceController(object target)
	{
		UnityEngine.GameObject g = null;

		return g;
	}

	/// <summary>
	/// A non-GameObject argument reaches the helper as null through the as cast.
	/// </summary>
	public object FindChildWithName(object obj, string name)
	{
		return (Utilities.GameObjectHelpers.FindChildWithName((obj as UnityEngine.GameObject), name));
	}

	/// <summary>
	/// Ticks are whole seconds since the game started, truncated; for example, Time.time 12.9 gives
	/// 12.
	/// </summary>
	public int GetTickCount()
	{
		return (int)UnityEngine.Time.time;
	}

	/// <summary>
	/// Places a new object at the source, or at a named bone of the source, and aims it. It first
	/// faces along +X, then along the source's forward tilted by SHOT_ANGLE plus the spawn
	/// definition's angleOffset. For example, SHOT_ANGLE 10 and offset 5 tilt it 15 degrees.
	/// </summary>
	public object SpawnObject(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule, Rules.Object spawnObject)
	{
		// A rule may fire without a source, so the stored fallback object stands in for it.
		if (source == null)
		{
			source = dummySourceObj;
		}

		UnityEngine.GameObject s = (source as UnityEngine.GameObject);
		if (target == null)
		{
			throw new Exception("RulesSystemCallbacks.TriggerAffect Null target - error" + rule.name);
		}
		if (context == null)
		{
			throw new Exception("RulesSystemCallbacks.TriggerAffect Null context - error" + rule.name);
		}
		if (rule == null)
		{
			throw new Exception("RulesSystemCallbacks.TriggerAffect Null rule - error");
		}

		// From here on s is dereferenced, so the source must resolve to a GameObject.
		UnityEngine.Vector3 p = s.transform.position;
		// The bone is looked up through the source's CharacterManager; if the bone is not found,
		// the spawn stays at the source's own position.
		if (!string.IsNullOrEmpty(spawnObject.spawnFromChildGameObject))
		{
			UnityEngine.GameObject childTransform = s.GetComponent<CharacterManager>().FindBoneGameObject(spawnObject.spawnFromChildGameObject);
			if (childTransform != null)
			{
				p = childTransform.transform.position;
			}
		}

		UnityEngine.GameObject spawnedObj = Utilities.WorldObjectHelpers.SpawnObject(s, spawnObject.gameObjectName, spawnObject, p, UnityEngine.Quaternion.identity);
		// Gives a known starting facing before the final LookAt below sets the real direction.
		spawnedObj.transform.LookAt(spawnedObj.transform.position + UnityEngine.Vector3.right, UnityEngine.Vector3.up);	//face forward initially
		spawnedObj.name = spawnedObj.name;
		// World right is the direction used when the source is null.
		UnityEngine.Vector3 lookAtDir = UnityEngine.Vector3.right;
		if(s != null)
		{
			lookAtDir = s.transform.forward;
		}
		
		float angle = 0.0f;
		object obj;
		// SHOT_ANGLE is an optional context variable; Convert.ToSingle accepts numbers or numeric
		// strings, and when the variable is absent it adds 0.
		angle += (obj = context.GetVariable("SHOT_ANGLE")) != null ? Convert.ToSingle(obj) : 0.0f;
		angle += spawnObject.angleOffset;
		// Rotates about the source's negative right axis, so in Unity's left-handed convention a
		// positive angle pitches the aim upward.
		lookAtDir = UnityEngine.Quaternion.AngleAxis(angle, -s.transform.right) * lookAtDir;

		spawnedObj.transform.LookAt(spawnedObj.transform.position + lookAtDir);

		return spawnedObj;
	}

    /// <summary>
    /// Plays a rule's presentation in a fixed order: the animation action on the target, animation
    /// variables on the source, VFX and SFX on the target, then popups. A null target, context or
    /// rule throws instead of running partly.
    /// </summary>
    public void TriggerAffect(object source, object target, float value, Rules.RuleContext context, Rules.Rule rule)
    {
		if (source == null)
		{
			source = dummySourceObj;
		}

        UnityEngine.GameObject s = (source as UnityEngine.GameObject);
        UnityEngine.GameObject t = (target as UnityEngine.GameObject);
		if (target == null)
		{
			throw new Exception("RulesSystemCallbacks.TriggerAffect Null target - error" + rule.name);
		}
		if (context == null)
		{
			throw new Exception("RulesSystemCallbacks.TriggerAffect Null context - error" + rule.name);
		}
		if (rule == null)
		{
			throw new Exception("RulesSystemCallbacks.TriggerAffect Null rule - error");
		}

		//////////////////////
		// Trigger Animation

		if (!string.IsNullOrEmpty(rule.animationAction))
		{
			// The event goes to the target's RulesMixin, with the target passed as both the source
			// and the target argument.
			GetRulesMixin(t).OnEvent(rule.animationAction, t, t, null);
		}

		//////////////////
		// Animation Vars

        if (rule.animationVars != null)
        {
            // Variables are applied to the source's AnimationController and skipped when it has
            // none. The debug log fires only when the source's name matches the character chosen
            // for event debugging.
            foreach (Rules.AnimationVar animVar in rule.animationVars)
            {
				if(GameManager.Instance.Debug.debugEventsOfCharacter != null && GameManager.Instance.Debug.debugEventsOfCharacter.Equals(s.name))
				{
					UnityEngine.Debug.Log("Animation Var= "+s.name+" "+animVar.name+" "+animVar.type+" "+animVar.value);
				}
                AnimationController ac = s.GetComponent<AnimationController>();
                if(ac != null)
                {
                    ac.UpdateAnimatorInputs(animVar);                       
                }
            }
        }

		////////////
		// VFX

		foreach(Rules.VFXTrigger vfx in rule.vfxtriggers)
		{			
			// Passes no status instance, so these effects are not tied to a status the way
			// OnStatusAdded ties its own for StopVFX.
			VFXManager.Instance.PlayVFX(vfx, t.transform, null);
		}

		////////////////
		// SFX Trigger

		foreach(Rules.SFXTrigger sfx in rule.sfxtriggers)
		{
			// Triggers with an empty sound name are skipped rather than played.
			if(!string.IsNullOrEmpty(sfx.sfx))
				Audio.AudioManager.Instance.PlaySFX(sfx, t.transform, null, sfx.sfxAlterList);
		}

		////////////
		// POP UP

		foreach(Rules.Popup p in rule.popups)
		{
			// Popups run in list order, after all audio and visual triggers.
			p.Execute();
		}	
    }//TriggerAffect

    /// <summary>
    /// Start and end call notifications need no game-side action, so both bodies are empty.
    /// </summary>
    public void OnStartCall(int index, object contextData)
    {
      
    }

    public void OnEndCall(int index, bool triggeredByStatus)
    {
       
    }

	//////////////////////
	// Statuses

	public Rules.RulesMixin GetRulesMixin(object gameObject)
	{
		// Finds the mixin through the RulesHandle registered for the GameObject. Non-GameObject
		// arguments throw with the object's text in the message.
		Rules.RulesMixin rulesMixin = null;
		if(!(gameObject is UnityEngine.GameObject))
		{
			throw new Exception(gameObject.ToString()+" is not a game object, cannot get the RulesMixin");
        }
        UnityEngine.GameObject go = ((UnityEngine.GameObject)gameObject);
        // A destroyed GameObject passes the type test but compares equal to null, so it takes the
        // exception branch.
        if (go != null)
        {
            RulesHandle h = RulesHandle.FindByGameObject(go);
            rulesMixin = h.RulesMixin;
        }
        else
        {
            throw new Exception("GetRulesMixin passed wrong object type");
        }
		return rulesMixin;
	}

	/// <summary>
	/// Shared final step of the added, removed, updated and restored handlers; it currently does
	/// nothing.
	/// </summary>
	void OnStatusChange(Rules.StatusInstance si)
	{
	}

	/// <summary>
	/// Status VFX are played with the status instance so removal can stop them; they play only when
	/// the target is a GameObject. Camera policy, music, SFX and global sound alters are then
	/// registered against the instance.
	/// </summary>
	public void OnStatusAdded(Rules.RulesMixin rm, Rules.StatusInstance si)
	{
		UnityEngine.GameObject gameObject = (si.target as UnityEngine.GameObject);
		if(gameObject != null)
		{
			for(int i = 0; i < si.status.vfxtriggers.Count; i++)
			{
				VFXManager.Instance.PlayVFX(si.status.vfxtriggers[i], gameObject.transform, si);							
			}
		}

		if(si.status.cameraPolicy != null)
		{
			LevelManager.Instance.GameplayCamera.AddGameplayEventCameraPolicy(si);
		}

		if(si.status.musicTrigger != null)
		{
			Audio.AudioManager.Instance.AddMusicTrigger(si.status.musicTrigger);
		}

		//////////////
		// SFX

		for(int i = 0; i < si.status.sfxtriggers.Count; i++)
		{
			Rules.SFXTrigger sfxTrigger = si.status.sfxtriggers[i];
			// SFX still play when the target is not a GameObject, with a null transform instead of
			// a position.
			if(!string.IsNullOrEmpty(sfxTrigger.sfx))
				Audio.AudioManager.Instance.PlaySFX(sfxTrigger, gameObject != null ? gameObject.transform : null, si, sfxTrigger.sfxAlterList);
		}

		foreach(Rules.SoundAlter sa in si.status.sfxAlterList)
		{
			Audio.AudioManager.Instance.ApplyGlobalSoundAlter(sa, si);
		}

		OnStatusChange(si);
	}

	/// <summary>
	/// Undoes what OnStatusAdded set up: camera policy, music trigger and per-status audio through
	/// StatusExpired. StopVFX is called only when the status defines VFX triggers.
	/// </summary>
	public void OnStatusRemoved(Rules.RulesMixin rm, Rules.StatusInstance si)
	{	
		if(si.status.cameraPolicy != null)
		{
			LevelManager.Instance.GameplayCamera.RemoveGameplayEventCameraPolicy(si);
		}

		if(si.status.musicTrigger != null)
		{
			Audio.AudioManager.Instance.RemoveMusicTrigger(si.status.musicTrigger);
		}

		Audio.AudioManager.Instance.StatusExpired(si);

		if(si.status.vfxtriggers.Count > 0)
		{
			VFXManager.Instance.StopVFX(si);
		}

		OnStatusChange(si);
	}

	/// <summary>
	/// An update changes no presentation; it only reaches the shared status hook.
	/// </summary>
	public void OnStatusUpdated(Rules.RulesMixin rm, Rules.StatusInstance si)
	{
		OnStatusChange(si);
	}

	/// <summary>
	/// No localization happens here; every ID gives an empty string.
	/// </summary>
	public string GetLocalizedStringByLocID(string locID)
	{
		string outString = string.Empty;		

		return outString;
	}

    /// <summary>
    /// Re-registers camera policy, music and SFX like OnStatusAdded, but plays no VFX and applies
    /// no global sound alters.
    /// </summary>
    public void OnStatusRestored(Rules.RulesMixin rm, Rules.StatusInstance si)
    {
        UnityEngine.GameObject gameObject = (si.target as UnityEngine.GameObject);
        if (si.status.cameraPolicy != null)
        {
            LevelManager.Instance.GameplayCamera.AddGameplayEventCameraPolicy(si);
        }

        if (si.status.musicTrigger != null)
        {
            Audio.AudioManager.Instance.AddMusicTrigger(si.status.musicTrigger);
        }

        //////////////
        // SFX

        for (int i = 0; i < si.status.sfxtriggers.Count; i++)
        {
            Rules.SFXTrigger sfxTrigger = si.status.sfxtriggers[i];
            if (!string.IsNullOrEmpty(sfxTrigger.sfx))
                Audio.AudioManager.Instance.PlaySFX(sfxTrigger, gameObject != null ? gameObject.transform : null, si, sfxTrigger.sfxAlterList);
        }

        OnStatusChange(si);
    }

    /// <summary>
    /// The GameObject must have an ObjectDescription, or a NullReferenceException is thrown.
    /// </summary>
    public Rules.Object GetObject(UnityEngine.GameObject gameObject)
    {
        Rules.Object obj = gameObject.GetComponent<ObjectDescription>().ObjectDefinitionReference;
        return obj;
    }


    public class SearchCallbacks : Rules.CommonSearchCallbacks
    {
		/// <summary>
		/// Game-specific search callbacks appended after the engine's common ones.
		/// </summary>
		public static Rules.ISearchCallback[] callbacks = new Rules.ISearchCallback[] 
			{
                    new SearchCallbacks.MainPlayer()
                    
			};

		public static List<Rules.ISearchCallback> Get()
		{
			// Builds a new list on each call, so callers can change it without affecting the
			// static arrays.
			var callbacks = new List<Rules.ISearchCallback>(Rules.CommonSearchCallbacks.callbacks);
			callbacks.AddRange(SearchCallbacks.callbacks);
			return callbacks;
		}



        public class MainPlayer : Rules.ISearchCallback
        {
            public List<System.Object> Evaluate(Rules.Search search, object searchTarget, List<System.Object> found, bool first)
            {
                // Adds the level's main player to the caller's found list, ignoring the search,
                // target and first flag. When there is no player the list is returned unchanged.
                UnityEngine.GameObject player = LevelManager.Instance.MainPlayer;

                if (player != null)
                {
                    found.Add(player);
                }

                return found;
            }
        }                  
    }

    public class ConditionCallbacks
    {
		/// <summary>
		/// Game-specific conditions; each returns 1 or 0 for true or false, or a raw count or
		/// progress value.
		/// </summary>
		public static Rules.IConditionCallback[] callbacks = new Rules.IConditionCallback[] 
		{
			new ConditionCallbacks.ValueEquals(),
            new ConditionCallbacks.IsTrackComplete(),
            new ConditionCallbacks.EventCount(),
            new ConditionCallbacks.TotalEventCount(),
            new ConditionCallbacks.SavedOnline(),
            new ConditionCallbacks.CampaignProgress(),
            new ConditionCallbacks.CurrentSelectedTrack(),
            new ConditionCallbacks.AchievementComplete(),
            new ConditionCallbacks.PlayerBoostCount(),
            new ConditionCallbacks.MedalCount(),
            new ConditionCallbacks.CurrentSceneName(),
            new ConditionCallbacks.IsUnlocked(),
            new ConditionCallbacks.IsAvailableForPurchase(),
            new ConditionCallbacks.IsConnectedToSocialNetwork(),
            new ConditionCallbacks.IsTutorialBranchInProgress(),
            new ConditionCallbacks.TutorialBranchProgress(),
            new ConditionCallbacks.IsWaxed(),
            new ConditionCallbacks.IsChallengeType()
		};

		public static List<Rules.IConditionCallback> Get()
		{
			// Common engine conditions come first and game ones after, matching the search table's
			// order.
			var callbacks = new List<Rules.IConditionCallback>(Rules.CommonConditionCallbacks.callbacks);
			callbacks.AddRange(ConditionCallbacks.callbacks);

			return callbacks;
		}

        public class CurrentSceneName : Rules.IConditionCallback
		{
			public float Evaluate(Rules.Condition condition, object conditionTarget, object self, ref List<Rules.StatusInstance> foundStatus, Rules.RuleContext context)
			{
                // Ordinal comparison, so the scene name must match exactly, including case.
                return UnityEngine.Application.loadedLevelName.Equals(condition.value, StringComparison.Ordinal)?1:0;
			}
		}

		public class ValueEquals : Rules.IConditionCallback
		{
			public float Evaluate(Rules.Condition condition, object conditionTarget, object self, ref List<Rules.StatusInstance> foundStatus, Rules.RuleContext context)
			{
				// Get the variables value
				object val = context.GetVariable(condition.datas.Get("variable"));

				// Both sides go through Convert.ToInt32, so a missing variable (null) converts to
				// 0 and equals a value of 0. A fractional number rounds to even, so 2.5 gives 2,
				// and a non-integer string throws FormatException.
				if(Convert.ToInt32(val) == Convert.ToInt32(condition.value))
				{
					return 1.0f;
				}
			
				return 0.0f;
			}
		}

        public class IsTrackComplete : Rules.IConditionCallback
        {
            public float Evaluate(Rules.Condition condition, object conditionTarget, object self, ref List<Rules.StatusInstance> foundStatus, Rules.RuleContext context)
            {
                // A track counts as complete when it has at least one mission and its saved
                // ratingAchieved is above 0. The i = 0 check decides it, since larger indexes only
                // need a higher rating; an empty name gives 0.
                string name = condition.value;
						
                if (!string.IsNullOrEmpty(name))
                {
                    foreach(var node in GameManager.Instance.SessionData.currentCampaign.nodeList)
                    {
						if(node.name.Equals(name))
						{
							for(int i = 0; i < node.missionList.Count; i++)
							{
								LevelResultsStats stats = GameManager.Instance.SavedData.LevelResults[node.id];
								if(stats.ratingAchieved > i)
								{
									return 1.0f;
								}
							}
						}
                    }		
                }

                return 0.0f;
            }
        }

        public class EventCount : Rules.IConditionCallback
        {
            public float Evaluate(Rules.Condition condition, object conditionTarget, object self, ref List<Rules.StatusInstance> foundStatus, Rules.RuleContext context)
            {
                string sceneName = condition.datas.Get("sceneName");
                string eventName = condition.datas.Get("eventName");

                // Count for one event name within one scene, both read from datas, returned as a
                // float.
                return Convert.ToSingle(RulesEventsTracker.GetEventCount(sceneName, eventName));
            }
        }

        public class TotalEventCount : Rules.IConditionCallback
        {
            public float Evaluate(Rules.Condition condition, object conditionTarget, object self, ref List<Rules.StatusInstance> foundStatus, Rules.RuleContext context)
            {
                string eventName = condition.datas.Get("eventName");
                // Same event count, but across all scenes.
                return Convert.ToSingle(RulesEventsTracker.GetTotalEventCount(eventName));
            }
        }

        public class SavedOnline : Rules.IConditionCallback
        {
            public float Evaluate(Rules.Condition condition, object conditionTarget, object self, ref List<Rules.StatusInstance> foundStatus, Rules.RuleContext context)
            {
                // The saved progression value is parsed as an int. An empty or non-numeric value
                // leaves progression at 0, since TryParse writes 0 on failure.
                string progressionValue = GameManager.Instance.SavedData.CampaignData.GetProgressionValue(condition.value);
                int progression = 0;
                if(!string.IsNullOrEmpty(progressionValue))
                {
                    int.TryParse(progressionValue, out progression);
                }   

                return progression;
            }
        }

		public class CampaignProgress : Rules.IConditionCallback
		{
			public float Evaluate(Rules.Condition condition, object conditionTarget, object self, ref List<Rules.StatusInstance> foundStatus, Rules.RuleContext context)
            {
				// Saved campaign progress is returned as is, not as 0 or 1.
				float progress = GameManager.Instance.SavedData.CampaignData.myCampaignProgress;

				return progress;
			}
		}

		public class CurrentSelectedTrack : Rules.IConditionCallback
		{
			public float Evaluate(Rules.Condition condition, object conditionTarget, object self, ref List<Rules.StatusInstance> foundStatus, Rules.RuleContext context)
			{
				// A null current node gives 0 instead of throwing.
				if(GameManager.Instance.SessionData.currentNode != null && GameManager.Instance.SessionData.currentNode.name.Equals(condition.value))
				{
					return 1;
				}

				return 0;
			}
		}

		public class AchievementComplete : Rules.IConditionCallback
		{
            public float Evaluate(Rules.Condition condition, object conditionTarget, object self, ref List<Rules.StatusInstance> foundStatus, Rules.RuleContext context)
            {
                string achievementId = condition.value;
				// An empty achievement ID gives 0 without querying the manager.
				if(!string.IsNullOrEmpty(achievementId))
				{
					Achievement.Achievement achievementInstance = Singleton<Achievement.AchievementManager>.Instance.GetAchievementInstance(achievementId);
					return achievementInstance.Completed() ? 1 : 0;
				}

                return 0;
            }
		}

        public class PlayerBoostCount : Rules.IConditionCallback
        {
            public float Evaluate(Rules.Condition condition, object conditionTarget, object self, ref List<Rules.StatusInstance> foundStatus, Rules.RuleContext context)
            {
				int boosts = 0;
				PlayerData pd = GameManager.Instance.SavedData.PersistentPlayerData;

				// Maps each boost name from condition.value to its key in the boosts table; any
				// other name gives 0.
				switch(condition.value)
				{
				case "Flow":
					boosts = pd.boosts["f"].Num;
					break;
				case "Rewind":
					boosts = pd.boosts["rw"].Num;
					break;
				case "Restart":
					boosts = pd.boosts["rs"].Num;
					break;
				case "Wax":
					boosts = pd.boosts["w"].Num;
					break;
				case "Ullr":
					boosts = pd.boosts["u"].Num;
					break;
				}

                return boosts;
            }
        }

        public class MedalCount : Rules.IConditionCallback
        {
            public float Evaluate(Rules.Condition condition, object conditionTarget, object self, ref List<Rules.StatusInstance> foundStatus, Rules.RuleContext context)
            {
                // A missing medal entry defaults to "0". The result is 1 only when the
                // prerequisite check returns Success.
                GameLogicFunctions.MedalPrerequisiteResult result = GameLogicFunctions.MedalPrerequisiteCheck(Convert.ToInt32(condition.datas.GetMaybe("BronzeMedals", "0")),
                                                                                                                Convert.ToInt32(condition.datas.GetMaybe("SilverMedals", "0")),
                                                                                                                Convert.ToInt32(condition.datas.GetMaybe("GoldMedals", "0")),
                                                                                                                Convert.ToInt32(condition.datas.GetMaybe("TotalMedals", "0")));

                return (result == GameLogicFunctions.MedalPrerequisiteResult.Success)?1.0f:0.0f;
            }
        }

        public class IsUnlocked : Rules.IConditionCallback
        {
            public float Evaluate(Rules.Condition condition, object conditionTarget, object self, ref List<Rules.StatusInstance> foundStatus, Rules.RuleContext context)
            {
                // global:: makes Tutorial resolve from the root namespace.
                return (global::Tutorial.TutorialManager.Instance.IsUnlocked(condition.value)) ? 1.0f : 0.0f;
            }
        }

        public class IsAvailableForPurchase : Rules.IConditionCallback
        {
            public float Evaluate(Rules.Condition condition, object conditionTarget, object self, ref List<Rules.StatusInstance> foundStatus, Rules.RuleContext context)
            {
                string item = condition.value;
                float result = 0;
                // Only one item ID is recognized. Any other ID logs a message and gives 0, and
                // null player data also leaves 0.
                switch (item)
                {
                case "season_opener111":
                    PlayerData pd = GameManager.Instance.SavedData.PersistentPlayerData;
                    if(pd != null)
                    {
                        // Gives 1 while not yet purchased and 0 once bought.
                        if(pd.hasPurchasedSeasonOpener)
                        {
                            result = 0.0f;
                        }
                        else
                        {
                            result = 1.0f;
                        }
                        
                    }
                    break;
                default:
                    UnityEngine.Debug.Log("Item not recognized as a PurchaseableItem");
                    result = 0;
                    break;
                }
                
                return result;
            }
        }

        public class IsConnectedToSocialNetwork : Rules.IConditionCallback
        {
            public float Evaluate(Rules.Condition condition, object conditionTarget, object self, ref List<Rules.StatusInstance> foundStatus, Rules.RuleContext context)
            {
                // condition.value gives the network type passed to the online manager's connection
                // check.
                string connectType = condition.value.ToString();
                if(OnlineManager.Instance.SocialNetworkConnected(connectType))
                {
                    return 1;
                }

                return 0;
            }
        }

        public class IsTutorialBranchInProgress : Rules.IConditionCallback
        {
            public float Evaluate(Rules.Condition condition, object conditionTarget, object self, ref List<Rules.StatusInstance> foundStatus, Rules.RuleContext context)
            {
                // 1 when a progress entry exists for the branch named by condition.value.
                return (Tutorial.TutorialManager.Instance.BranchProgression.ContainsKey(condition.value)) ? 1.0f : 0.0f;
            }
        }

        public class TutorialBranchProgress : Rules.IConditionCallback
        {
            public float Evaluate(Rules.Condition condition, object conditionTarget, object self, ref List<Rules.StatusInstance> foundStatus, Rules.RuleContext context)
            {
                // Gives the stored progress for the branch; IsTutorialBranchInProgress reports
                // whether that key exists.
                return Tutorial.TutorialManager.Instance.BranchProgression[condition.value];
            }
        }
        public class IsWaxed : Rules.IConditionCallback
        {
            public float Evaluate(Rules.Condition condition, object conditionTarget, object self, ref List<Rules.StatusInstance> foundStatus, Rules.RuleContext context)
            {
                // Reads the current race setup's wax flag as 1 or 0.
                return GameManager.Instance.SessionData.raceSetupData.usingWax ? 1.0f:0.0f;
            }
        }
        public class IsChallengeType : Rules.IConditionCallback
        {
            public float Evaluate(Rules.Condition condition, object conditionTarget, object self, ref List<Rules.StatusInstance> foundStatus, Rules.RuleContext context)
            {
                // 1 only when the current race type is Challenge.
                return GameManager.Instance.SessionData.raceSetupData.type == SessionData.RaceSetupData.RaceType.Challenge ? 1.0f : 0.0f;
            }
        }
    }

}
