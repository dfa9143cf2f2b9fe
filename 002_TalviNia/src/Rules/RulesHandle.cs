using System.Collections.Generic;
using Rules;
using UnityEngine;

/// <summary>
/// Fires rules events for the object it sits on, into the rules of the statuses it holds (those of
/// the rules Object named by objectName are added on Awake).
/// </summary>
public class RulesHandle : MonoBehaviour
{
	public string objectName;
	protected RulesMixin m_rulesMixin;

	public RulesMixin RulesMixin
	{
		get
		{
			if (m_rulesMixin == null)
			{
				m_rulesMixin = new RulesMixin(gameObject);
			}
			return m_rulesMixin;
		}
	}

	public static RulesHandle FindByGameObject(GameObject gameObject)
	{
		return gameObject.GetComponent<RulesHandle>();
	}

	public void Awake()
	{
		if (!string.IsNullOrEmpty(objectName))
		{
			foreach (Status s in RulesManager.instance.GetByName<Rules.Object>(objectName, true).statusList)
			{
				RulesMixin.AddStatus(s, gameObject, gameObject);
			}
		}
	}

	public void Update()
	{
		RulesMixin.Update(Time.deltaTime);
	}

	public void FireEvent(string eventName, GameObject source = null, GameObject target = null)
	{
		RulesMixin.OnEvent(eventName, source ?? gameObject, target ?? gameObject, null);
	}

	public void FireEventWithArg(string eventName, GameObject source, GameObject target, string argName, float value)
	{
		RuleContext context = new RuleContext(null, eventName, source, target);
		context.SetVariable(argName, value);
		RulesMixin.OnEvent(eventName, source, target, context);
	}

	public void FireEventOnRuleList(string eventName, List<Rule> ruleList)
	{
		RulesManager.instance.RunRules(ruleList, eventName, gameObject, gameObject, null);
	}
}

/// <summary>
/// Names the rules Object (with its rules) that a UI element stands for.
/// </summary>
public class RulesObject : MonoBehaviour
{
	public string objectName;

	public Rules.Object ObjectDesc
	{
		get { return RulesManager.instance.GetByName<Rules.Object>(objectName, true); }
	}
}

/// <summary>
/// Marks where a layer of track prefabs is placed.
/// </summary>
public class LevelLayer : MonoBehaviour
{
	public PrefabGroupLayer m_prefabGroupLayer;
}

/// <summary>
/// The game's affects that rules name: SendMessage sends the rule's message to the target object,
/// with the rule's source as argument.
/// </summary>
public class RulesAffectCallbacks
{
	public static List<IAffectCallback> Get()
	{
		List<IAffectCallback> affects = new List<IAffectCallback> { new SendMessage() };
		affects.AddRange(Tutorial.TutorialAffects.Get());
		return affects;
	}

	public class SendMessage : IAffectCallback
	{
		public void Execute(object source, object target, float value, RuleContext context, Rule rule)
		{
			((GameObject)target).SendMessage(rule.message, source, SendMessageOptions.DontRequireReceiver);
		}
	}
}
