/*
 * Holds the data records that rules, campaigns, tracks, gear, tuning and audio/camera settings are
 * read into, plus the little logic that works on them. KeyValueData looks values up by key, or by
 * type and key; Loot copies its reward lists or picks one entry of each. Scene turns one layer
 * into a list of prefab node descriptions, shuffling RANDOM groups with its own random generator.
 * EquipmentModule keeps one item per slot and mirrors each worn item's statuses into the owner's
 * RulesMixin. SoundControl derives the start and end of a sound change from an original value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rules
{
	// Plain records filled from the rules XML (see RulesManager).

	public class Object
	{
		public string name;
		public string gameObjectName;
		public string spawnFromChildGameObject;
		public float angleOffset;
		public float value;
		public float valueLevel;
		public float health;
		public float healthLevel;
		public bool resetOnDeath;
		public int penetration = -1;
		public int level;
		public float expRewardValueRatio;
		public float expForLevel;
		public float expLevelModifier;
		public List<Status> statusList = new List<Status>();
		public List<Rule> ruleList = new List<Rule>();
	}

	public class KeyValue
	{
		public string type;
		public string key;
		public string value;

		public KeyValue()
		{
		}

		public KeyValue(string key, string value)
		{
			this.key = key;
			this.value = value;
		}
	}

	/// <summary>
	/// A bundle of key/value pairs (costs, rewards, condition data).
	/// </summary>
	public class KeyValueData : List<KeyValue>
	{
		public string name;

		public KeyValueData()
		{
		}

		public KeyValueData(string key, string value)
		{
		}

		/// <summary>
		/// Goes through GetMaybe with no default, so a key that is present but holds a null value
		/// also throws KeyNotFoundException, just like a missing key.
		/// </summary>
		public string Get(string key)
		{
			string value = GetMaybe(key);
			if (value == null)
			{
				throw new KeyNotFoundException(key);
			}
			return value;
		}

		/// <summary>
		/// List.Find returns the first entry in list order, so when a key appears twice the later
		/// value is never seen. The default is used only when no entry matches; a matching entry
		/// whose value is null still returns null.
		/// </summary>
		public string GetMaybe(string key, string defaultValue = null)
		{
			KeyValue kv = Find(k => k.key == key);
			return kv != null ? kv.value : defaultValue;
		}

		/// <summary>
		/// Both type and key must match the same entry; unlike GetMaybe there is no default, and no
		/// match gives null.
		/// </summary>
		public string GetByType(string type, string key)
		{
			KeyValue kv = Find(k => k.type == type && k.key == key);
			return kv != null ? kv.value : null;
		}
	}

	public class ComplexLootResult
	{
		public List<KeyValue> rewards = new List<KeyValue>();
	}

	/// <summary>
	/// Gives all its rewards, or one of them at random with CHOOSE.
	/// </summary>
	public class Loot
	{
		public string name;
		public LootOperation operation;
		public List<string> rewards = new List<string>();
		public List<ComplexLootResult> complexRewards = new List<ComplexLootResult>();

		/// <summary>
		/// The plain and the complex rewards go through Pick separately, so with CHOOSE each list
		/// draws its own random index and the two picks need not line up.
		/// </summary>
		public void Execute(int level, Object target, out List<string> items, out List<ComplexLootResult> complex)
		{
			items = Pick(rewards);
			complex = Pick(complexRewards);
		}

		/// <summary>
		/// Always returns a new list, so callers can change the result without touching the record.
		/// UnityEngine.Random.Range with int arguments excludes the maximum, so for three rewards
		/// the index is 0, 1 or 2. An empty list with CHOOSE skips the draw and falls through to an
		/// empty copy.
		/// </summary>
		private List<T> Pick<T>(List<T> all)
		{
			if (operation == LootOperation.CHOOSE && all.Count > 0)
			{
				return new List<T> { all[UnityEngine.Random.Range(0, all.Count)] };
			}
			return new List<T>(all);
		}
	}

	public partial class Popup
	{
		public string name;
		public string popupType;
		public string title;
		public string description;
		public float lifetime;
		public List<Rule> rulesList = new List<Rule>();
	}

	public class TutorialStepDesc
	{
		public string name;
		public string branch;
		public List<Rule> ruleList = new List<Rule>();
	}

	public class Campaign
	{
		public string name;
		public List<Node> nodeList = new List<Node>();
		public List<Rule> ruleList = new List<Rule>();
	}

	public partial class Node
	{
		public int id;
		public string name;
		public string location;
		public KeyValueData costs = new KeyValueData();
		public List<Mission> missionList = new List<Mission>();
		public List<string> nextNodeLocations = new List<string>();
		public bool anyMissionCompletes;
		public bool hideWhenUnavailable;
		public NodeState state;
		/// <summary>
		/// ConditionList.Evaluate starts from the identity of its combining operator, so an empty
		/// list gives true for AND-style types and false for OR, then negation makes NAND false and
		/// NOR true.
		/// </summary>
		public ConditionList conditions = new ConditionList();
		public ConditionList completionConditions = new ConditionList();
		public string currentTexture;
		public string availableTexture;
		public string unavailableTexture;
	}

	public class Mission
	{
		public string name;
		public string type;
		public float value;
		public List<string> tags = new List<string>();
		public string content;
		public KeyValueData rewards = new KeyValueData();
		public bool collect;
		public float cooldown;
		public bool repeatable;
		public ConditionList conditions = new ConditionList();
		public ConditionList showConditions = new ConditionList();
	}

	/// <summary>
	/// An achievement: reached when its count is; uniqueID names it to the networks.
	/// </summary>
	public class AchievementDescription
	{
		public string name;
		public string uniqueID;
		public bool invisible;
		public int count = 1;
	}

	// ---- Track building ----

	/// <summary>
	/// A race track: layers of prefab groups (placed in order or shuffled with the scene's seed).
	/// </summary>
	public class Scene
	{
		public int id;
		public string name;
		public int seed;
		public int level;
		public int levelIncrease;
		public SkyboxData skybox;
		public MusicTrigger musicTrigger;
		public float fogStart;
		public float fogEnd;
		public string fogColor = "1,1,1,1";
		public float farClipPlane = -1f;
		public int preloadCount = 1;
		public List<PlayerSpawn> playerSpawnList = new List<PlayerSpawn>();
		public List<SceneLayer> layerList = new List<SceneLayer>();
		public KeyValueData data = new KeyValueData();
		/// <summary>
		/// Until ResetRandomSeed runs this generator is created without a seed, so shuffles are not
		/// repeatable between runs. Every layer and group of the scene draws from this one
		/// generator.
		/// </summary>
		private System.Random m_random = new System.Random();

		/// <summary>
		/// Restarting the generator from seed makes the following ExecuteLayer calls give the same
		/// shuffles again, as long as they come in the same order, because each RANDOM group draws
		/// from the shared sequence.
		/// </summary>
		public void ResetRandomSeed()
		{
			m_random = new System.Random(seed);
		}

		/// <summary>
		/// Sets instanceCount back to 0 on every spawn policy in every prefab group of every layer.
		/// </summary>
		public void Reset()
		{
			foreach (SceneLayer l in layerList)
			{
				foreach (PrefabGroup g in l.prefabGroups)
				{
					g.instanceSpawnPolicyList.ForEach(sp => sp.ResetInstanceValues());
				}
			}
		}

		public List<PrefabGroupLayer> GetLayers()
		{
			return layerList.ConvertAll(l => l.layer);
		}

		/// <summary>
		/// List.Find returns null when the layer is not in layerList, and reading repeatCount then
		/// throws NullReferenceException; if a layer is listed twice, the first entry's count is
		/// used.
		/// </summary>
		public int GetLayerRepeatCount(PrefabGroupLayer layer)
		{
			return layerList.Find(l => l.layer == layer).repeatCount;
		}

		/// <summary>
		/// Walks the layer's groups in list order and emits one description per prefab, each
		/// pointing back to its group so callers can reach its spawn, camera and music settings. A
		/// layer that is not in the scene throws NullReferenceException here, just as in
		/// GetLayerRepeatCount.
		/// </summary>
		public List<SceneNodeDescription> ExecuteLayer(PrefabGroupLayer layer)
		{
			List<SceneNodeDescription> nodes = new List<SceneNodeDescription>();
			foreach (PrefabGroup group in layerList.Find(l => l.layer == layer).prefabGroups)
			{
				// The copy is what gets shuffled, so group.prefabs keeps its declared order for
				// later calls.
				List<string> prefabs = new List<string>(group.prefabs);
				// A Fisher-Yates shuffle: Next(i + 1) gives 0..i, so for [A, B, C] index 2 swaps
				// with 0..2, then index 1 with 0..1. The order check sits in the loop condition,
				// so non-random groups draw no numbers and leave the sequence unchanged for later
				// groups.
				for (int i = prefabs.Count - 1; group.order == PrefabOrderType.RANDOM && i > 0; i--)
				{
					int j = m_random.Next(i + 1);
					string p = prefabs[i];
					prefabs[i] = prefabs[j];
					prefabs[j] = p;
				}
				foreach (string p in prefabs)
				{
					nodes.Add(new SceneNodeDescription { prefabName = p, prefabGroupPointer = group });
				}
			}
			return nodes;
		}
	}

	public class SceneLayer
	{
		public PrefabGroupLayer layer;
		public int repeatCount;
		public List<PrefabGroup> prefabGroups = new List<PrefabGroup>();
	}

	public class PrefabGroup
	{
		public string name;
		public PrefabOrderType order;
		public List<string> prefabs = new List<string>();
		public List<SpawnPolicy> instanceSpawnPolicyList = new List<SpawnPolicy>();
		public List<CameraPolicy> cameraPolicyList = new List<CameraPolicy>();
		public MusicTrigger musicTrigger;
	}

	public class SceneNodeDescription
	{
		public string prefabName;
		public PrefabGroup prefabGroupPointer;
	}

	public class SpawnPolicy
	{
		public string name;
		public int instanceCount;

		public void ResetInstanceValues()
		{
			instanceCount = 0;
		}
	}

	public class SkyboxData
	{
		public string prefab = "SkyBox";
		public string texture;
		public string atlas;
	}

	public class PlayerSpawn
	{
		public string player;
		public string spawner;
		public List<Status> statusList = new List<Status>();
		public List<EventTriggerAgent> eventTriggerList = new List<EventTriggerAgent>();
	}

	/// <summary>
	/// A racer's trigger: fires the event name at each event node within distance.
	/// </summary>
	public class EventTriggerAgent
	{
		public string name;
		public string tag;
		public float distance;
	}

	// ---- Gear ----

	public partial class Wargear
	{
		public int id;
		public string name;
		public int level;
		public float value;
		public float valueLevel;
		public float cashprice;
		public int premiumprice;
		public int lootprice;
		public int deliverytime;
		public int numUses;
		public string icon;
		public List<ModelData> modelDataList = new List<ModelData>();
		public List<Status> statusList = new List<Status>();
		public List<EquipmentSlot> slots = new List<EquipmentSlot>();
	}

	public class ModelData
	{
		public string model;
	}

	/// <summary>
	/// Declared once per slot and named by the gear, so gear of one slot shares one instance.
	/// </summary>
	public class EquipmentSlot
	{
		public string name;

		/// <summary>
		/// The same string as name under another property name; a getter only, so no separate value
		/// is stored.
		/// </summary>
		public string slot
		{
			get { return name; }
		}
	}

	/// <summary>
	/// Gear equipped on an object, one item per slot; each item's statuses are held while it is on.
	/// </summary>
	public class EquipmentModule
	{
		private GameObject m_owner;
		private RulesMixin m_rules;
		private List<Wargear> m_items = new List<Wargear>();
		/// <summary>
		/// The status instances added for each equipped item, so UnEquip removes exactly those
		/// instances.
		/// </summary>
		private Dictionary<Wargear, List<StatusInstance>> m_statuses = new Dictionary<Wargear, List<StatusInstance>>();

		public EquipmentModule(GameObject owner, RulesMixin rules, Object definition)
		{
			m_owner = owner;
			m_rules = rules;
		}

		public string[] GetEquipmentList()
		{
			return m_items.ConvertAll(w => w.name).ToArray();
		}

		/// <summary>
		/// An unknown name changes nothing. Every worn item that shares a slot instance with the
		/// new gear is unequipped first; the loop runs over a copy because UnEquip edits m_items.
		/// The owner is both source and target of each status, and the default duration of -1 takes
		/// the status's own duration.
		/// </summary>
		public void Equip(string name)
		{
			Wargear gear = RulesManager.instance.GetByName<Wargear>(name, true);
			if (gear == null)
			{
				return;
			}
			foreach (Wargear other in m_items.ToArray())
			{
				// List.Contains on EquipmentSlot uses reference equality here, since the class
				// does not override Equals, so two items clash only when they hold the same slot
				// object.
				if (other.slots.Exists(s => gear.slots.Contains(s)))
				{
					UnEquip(other.name);
				}
			}
			m_items.Add(gear);
			// AddStatus renews a status the owner already holds and returns that existing
			// instance, so the stored list can contain instances that were added before this item.
			m_statuses[gear] = gear.statusList.ConvertAll(s => m_rules.AddStatus(s, m_owner, m_owner));
		}

		/// <summary>
		/// Only the first worn item with this name is removed. RemoveStatus calls back only for
		/// instances still held, so statuses that have already run out are passed over without a
		/// callback.
		/// </summary>
		public void UnEquip(string name)
		{
			Wargear gear = m_items.Find(w => w.name == name);
			if (gear != null)
			{
				m_items.Remove(gear);
				m_statuses[gear].ForEach(m_rules.RemoveStatus);
			}
		}

		public void ClearAllSlots()
		{
			// GetEquipmentList returns a new array, so UnEquip can change m_items while this loop
			// runs.
			foreach (string name in GetEquipmentList())
			{
				UnEquip(name);
			}
		}
	}

	// ---- Tuning ----

	public class GameTuningData
	{
		public string name;
		public BaseTuning startTuning;
		public BaseTuning jumpTuning;
		public BaseTuning startBoostTuning;
		public LungeTuning lungeTuning;
		public List<BaseTuning> turnTuning = new List<BaseTuning>();
		public BaseTuning proJumpEnterTuning;
		public BaseTuning proJumpExitTuning;
		public ChallengeTracks challengeTracks;
		public GameplayData gameplayData;
	}

	public class BaseTuning
	{
		public List<TuningRange> tuningRange = new List<TuningRange>();
		public float rangeDist;
		public float latePenalty;
		public float maxPenalty;
		public float assistPercent;
		public Popup latePopup;
		public Popup lateHintPopup;
	}

	public class LungeTuning : BaseTuning
	{
		public float missPenalty;
	}

	public class TuningRange
	{
		public string id;
		public string name;
		public string range;
		public string score;
		public string penalty;
		public Popup popup;
		public Popup hintPopup;
		public AnimType animType;
	}

	public class GameplayData
	{
		public List<GearTier> tiers = new List<GearTier>();
		public int numUllrsPerRace;
		public float waxBoostVal;
		public float deliverNowTimePerPremiumUnit;
		public int lastCallFrequency;
		public int ticketRegenerationCount;
		public int ticketRegenerationTick;
		public int initialTicketCount;
	}

	public class GearTier
	{
		public int minlevel;
		public int maxlevel;
		public Colour colour = new Colour();
	}

	public class Colour
	{
		public float r;
		public float g;
		public float b;
		public float a = 1f;

		/// <summary>
		/// Builds a new Color on each read; a is 1 unless it is set, so an unset colour is opaque.
		/// </summary>
		public Color unityColour
		{
			get { return new Color(r, g, b, a); }
		}
	}

	public class ChallengeTracks
	{
		public List<TrackData> trackDataList = new List<TrackData>();

		public class TrackData
		{
			public int id;
			public string scene;
			public string lootID;
			public string locNameID;
		}
	}

	public class CurveBehaviourList
	{
		public string name;
		public List<CurveBehaviour> behaviours = new List<CurveBehaviour>();

		/// <summary>
		/// One entry per behaviour, in list order, with duplicate contexts kept.
		/// </summary>
		public List<string> GetContextList()
		{
			return behaviours.ConvertAll(b => b.context);
		}

		/// <summary>
		/// Takes the first behaviour whose context matches; with no match, behaviour is null and
		/// reading its curve list throws NullReferenceException.
		/// </summary>
		public void Execute(string context, out CurveBehaviour behaviour, out List<CurveData> curveDataList)
		{
			behaviour = behaviours.Find(b => b.context == context);
			curveDataList = behaviour.curveDataList;
		}
	}

	public class CurveBehaviour
	{
		public string context;
		public List<CurveData> curveDataList = new List<CurveData>();
	}

	public class CurveData
	{
		public float magnitudePercentage;
		public float timePercentage;
		public string easeType;
	}

	// ---- Camera, sound, effects, animation ----

	public class CameraPolicy
	{
		public string name;
		public CameraPolicyType policyType;
		public CameraBlendMode blendMode;
		public string sceneCamera;
		public float blendInTime;
		public float fieldOfView = 60f;
		public OrbitParams orbitParams = new OrbitParams();
		public FixedParams fixedParams = new FixedParams();
		public SplineParams splineParams = new SplineParams();
		public FollowCamParams followParams = new FollowCamParams();
	}

	public class OrbitParams
	{
		public float orbitDelay;
		public bool autoCenter;
		public float heightOffset;
		public float orbitSpeed;
		public float orbitDistance;
		public float orbitHeight;
	}

	public class FixedParams
	{
		public bool autoCenter;
		public float heightOffset;
	}

	public class SplineParams
	{
		public string rideSplineName;
		public string lookSplineName;
		public float delayStart;
		public float moveDuration;
		public bool lookAtTarget;
		public float lookAtTargetOffset;
	}

	public class FollowCamParams
	{
		public float rotationFromTargetFacing;
		public float pitchMin;
		public float pitchMax;
		public float distanceFromTargetMin;
		public float distanceFromTargetMax;
		public float percentFromScreenLeftMin;
		public float percentFromScreenLeftMax;
		public float percentFromScreenBottomMin;
		public float percentFromScreenBottomMax;
		public float rotationMatchAcceleration;
		public float rotationMatchMaxSpeed;
		public float springStartTop;
		public float springStartBot;
		public float springStartLeft;
		public float springStartRight;
		public float springStiffnessHoriz;
		public float springStiffnessVert_Top;
		public float springStiffnessVert_Bot;
		public float springStiffnessDepth;
	}

	public class MusicTrigger
	{
		public string name;
		public string music;
		public int priority;
	}

	public class SFXTrigger
	{
		public string sfx;
		public List<SoundAlter> sfxAlterList = new List<SoundAlter>();
	}

	public class VFXTrigger
	{
		public string vfx;
		public string bone;
		public VFXPlayType playType;
	}

	/// <summary>
	/// A sound change run by the sound alter named by type.
	/// </summary>
	public class SoundAlter
	{
		public string name;
		public string type;
		public bool restoreAudio;
		public float percentage;
		public float semitonePerSpeedUnit;
		public SoundControl volumeControl;
		public SoundControl pitchControl;
		public SoundControl cutoffFrequencyControl;
	}

	public class SoundControl
	{
		public bool percentageBased;
		public float from;
		public float to;
		public float lerpTime;
		public float min;
		public float max;

		/// <summary>
		/// The start and end of the change for an original value (scaled by from/to when
		/// percentage based), kept within min..max when a range is given.
		/// </summary>
		public void TransformValue(float original, out float start, out float end)
		{
			start = percentageBased ? original * from : from;
			end = percentageBased ? original * to : to;
			// A range is applied only when max is above min, so leaving both at 0 turns clamping
			// off. Example: percentage based, original 0.8, from 0.5, to 1.5 gives start 0.4 and
			// end 1.2; with min 0 and max 1 the end is clamped to 1.
			if (max > min)
			{
				start = Mathf.Clamp(start, min, max);
				end = Mathf.Clamp(end, min, max);
			}
		}
	}

	public class AnimationVar
	{
		public string name;
		public string varName;
		public string type;
		public string value;
		public string when;
		public int layer;
		public List<AnimationVar> avList = new List<AnimationVar>();
	}
}

/// <summary>
/// How well a timed action was hit (named by the tuning data).
/// </summary>
public enum AnimType
{
	PERFECT,
	GREAT,
	GOOD,
	EARLY,
	LATE,
}

public enum AnimvarTiming
{
	IMMEDIATE,
	ON_ENTER_NEXT_STATE,
	ON_EXIT_NEXT_STATE,
}
