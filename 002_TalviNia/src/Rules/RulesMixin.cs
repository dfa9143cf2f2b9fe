using System;
using System.Collections.Generic;

namespace Rules
{
	/// <summary>
	/// One object's rules state: its statuses (with their tags, modifiers and rules).
	/// </summary>
	public class RulesMixin
	{
		public object owner;
		public bool aiDisabled;
		private List<StatusInstance> m_statuses = new List<StatusInstance>();

		public RulesMixin(object owner)
		{
			this.owner = owner;
		}

		public List<StatusInstance> StatusList
		{
			get { return m_statuses; }
		}

		/// <summary>
		/// Runs the rules of every status held for this event.
		/// </summary>
		public void OnEvent(string eventName, object source, object target, RuleContext context)
		{
			foreach (StatusInstance si in m_statuses.ToArray())
			{
				RulesManager.instance.RunRules(si.status.ruleList, eventName, source, target, context);
			}
		}

		/// <summary>
		/// Adds a status for duration seconds (below 0: the status's own duration; 0: until removed).
		/// A status already held is renewed.
		/// </summary>
		public StatusInstance AddStatus(Status status, object source, object target, int duration = -1)
		{
			StatusInstance si = m_statuses.Find(s => s.status == status);
			float time = duration < 0 ? status.duration : duration;
			if (si != null)
			{
				si.timeLeft = time;
				RulesManager.instance.callbacks.OnStatusUpdated(this, si);
				return si;
			}
			si = new StatusInstance { status = status, source = source, target = target, timeLeft = time };
			m_statuses.Add(si);
			RulesManager.instance.callbacks.OnStatusAdded(this, si);
			return si;
		}

		public void RemoveStatus(Status status)
		{
			StatusInstance si = m_statuses.Find(s => s.status == status);
			if (si != null)
			{
				RemoveStatus(si);
			}
		}

		public void RemoveStatus(StatusInstance si)
		{
			if (m_statuses.Remove(si))
			{
				RulesManager.instance.callbacks.OnStatusRemoved(this, si);
			}
		}

		/// <summary>
		/// Counts down timed statuses and removes those that ran out.
		/// </summary>
		public void Update(float deltaTime)
		{
			foreach (StatusInstance si in m_statuses.ToArray())
			{
				if (si.timeLeft > 0 && (si.timeLeft -= deltaTime) <= 0)
				{
					RemoveStatus(si);
				}
			}
		}

		public float GetModifier(ModifierType type)
		{
			float total = 0;
			foreach (StatusInstance si in m_statuses)
			{
				foreach (Modifier m in si.status.modifierList)
				{
					if (m.type == type)
					{
						total += m.value;
					}
				}
			}
			return total;
		}

		public bool HasStatusWithTag(string tag)
		{
			List<StatusInstance> found = null;
			return HasStatusWithTag(tag, ref found);
		}

		public bool HasStatusWithTag(string tag, ref List<StatusInstance> found)
		{
			bool has = false;
			foreach (StatusInstance si in m_statuses)
			{
				if (si.status.tags.Contains(tag))
				{
					has = true;
					if (found != null)
					{
						found.Add(si);
					}
				}
			}
			return has;
		}

		public void OnDisableAI(object target)
		{
			aiDisabled = true;
		}
	}

	public class Status
	{
		public string name;
		public float duration;
		public List<string> tags = new List<string>();
		public List<Modifier> modifierList = new List<Modifier>();
		public List<Rule> ruleList = new List<Rule>();
		public List<VFXTrigger> vfxtriggers = new List<VFXTrigger>();
		public List<SFXTrigger> sfxtriggers = new List<SFXTrigger>();
		public List<SoundAlter> sfxAlterList = new List<SoundAlter>();
		public CameraPolicy cameraPolicy;
		public MusicTrigger musicTrigger;
	}

	public class StatusInstance
	{
		public Status status;
		public object source;
		public object target;
		public float timeLeft;
	}

	public class Modifier
	{
		public ModifierType type;
		public float value;
	}

	/// <summary>
	/// On eventName, when conditions hold: the game's affect (animation, effects, popups), the named
	/// affect callback, status changes and a spawn, for the target or what the search finds.
	/// </summary>
	public class Rule
	{
		public string name;
		public string eventName;
		public ConditionList conditions;
		public Search search;
		public float value;
		public string affect;
		public string message;
		public string animationAction;
		public List<AnimationVar> animationVars = new List<AnimationVar>();
		public List<VFXTrigger> vfxtriggers = new List<VFXTrigger>();
		public List<SFXTrigger> sfxtriggers = new List<SFXTrigger>();
		public List<Popup> popups = new List<Popup>();
		public List<Status> addStatus = new List<Status>();
		public List<Status> removeStatus = new List<Status>();
		public Object spawnObject;
	}

	/// <summary>
	/// The event being run and its variables (inherited from the context it was fired with).
	/// </summary>
	public class RuleContext
	{
		public string eventName;
		public object source;
		public object target;
		private RuleContext m_parent;
		private Dictionary<string, object> m_variables = new Dictionary<string, object>();

		public RuleContext(RuleContext parent, string eventName, object source, object target)
		{
			m_parent = parent;
			this.eventName = eventName;
			this.source = source;
			this.target = target;
		}

		public object GetVariable(string name)
		{
			object value;
			if (name != null && m_variables.TryGetValue(name, out value))
			{
				return value;
			}
			return m_parent != null ? m_parent.GetVariable(name) : null;
		}

		public void SetVariable(string name, object value)
		{
			m_variables[name] = value;
		}
	}

	/// <summary>
	/// A condition callback (named by type) whose answer is compared with compareTo (NONE: not 0).
	/// </summary>
	public class Condition
	{
		public string type;
		public string value;
		public Comparison comparison;
		public float compareTo;
		public KeyValueData datas = new KeyValueData();

		public bool Evaluate(object target, object self, RuleContext context)
		{
			List<StatusInstance> found = null;
			float v = RulesManager.instance.ConditionCallbacks.Get(type).Evaluate(this, target, self, ref found, context);
			switch (comparison)
			{
			case Comparison.GT: return v > compareTo;
			case Comparison.LT: return v < compareTo;
			case Comparison.EQ: return v == compareTo;
			case Comparison.NE: return v != compareTo;
			case Comparison.GTE: return v >= compareTo;
			case Comparison.LTE: return v <= compareTo;
			default: return v != 0;
			}
		}
	}

	/// <summary>
	/// Conditions (and nested lists) combined by type.
	/// </summary>
	public class ConditionList : List<Condition>
	{
		public ConditionListType type;
		public List<ConditionList> conditionLists = new List<ConditionList>();

		public List<Condition> conditions
		{
			get { return this; }
		}

		public bool Evaluate(string debugContext, object target, object self, RuleContext context = null)
		{
			bool any = type == ConditionListType.OR || type == ConditionListType.NOR;
			bool result = !any;
			foreach (Condition c in this)
			{
				result = any ? result || c.Evaluate(target, self, context) : result && c.Evaluate(target, self, context);
			}
			foreach (ConditionList l in conditionLists)
			{
				result = any ? result || l.Evaluate(debugContext, target, self, context) : result && l.Evaluate(debugContext, target, self, context);
			}
			return type == ConditionListType.NAND || type == ConditionListType.NOR ? !result : result;
		}
	}

	/// <summary>
	/// Finds a rule's targets through the search callback named by type.
	/// </summary>
	public class Search
	{
		public string type;
		public bool first;
	}

	public class CommonSearchCallbacks
	{
		public static ISearchCallback[] callbacks = new ISearchCallback[] { new Self() };

		public class Self : ISearchCallback
		{
			public List<object> Evaluate(Search search, object searchTarget, List<object> found, bool first)
			{
				found.Add(searchTarget);
				return found;
			}
		}
	}

	public class CommonConditionCallbacks
	{
		public static IConditionCallback[] callbacks = new IConditionCallback[] { new HasStatusWithTag(), new Variable() };

		/// <summary>
		/// 1 when the condition's target holds a status tagged value.
		/// </summary>
		public class HasStatusWithTag : IConditionCallback
		{
			public float Evaluate(Condition condition, object conditionTarget, object self, ref List<StatusInstance> foundStatus, RuleContext context)
			{
				return RulesManager.instance.callbacks.GetRulesMixin(conditionTarget).HasStatusWithTag(condition.value, ref foundStatus) ? 1 : 0;
			}
		}

		/// <summary>
		/// The number held by the event's variable named value (0 when unset).
		/// </summary>
		public class Variable : IConditionCallback
		{
			public float Evaluate(Condition condition, object conditionTarget, object self, ref List<StatusInstance> foundStatus, RuleContext context)
			{
				return Convert.ToSingle(context.GetVariable(condition.value));
			}
		}
	}
}
