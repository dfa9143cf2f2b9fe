using System.Collections.Generic;
using Rules;

namespace Tutorial
{
	/// <summary>
	/// The tutorial's rules affects (appended to RulesAffectCallbacks); each reads its argument from
	/// the rule's message: a step name, a branch name or an UnlockType name.
	/// </summary>
	public static class TutorialAffects
	{
		public static List<IAffectCallback> Get()
		{
			return new List<IAffectCallback> { new ActivateTutorialStep(), new CompleteTutorialStep(), new Unlock() };
		}

		public class ActivateTutorialStep : IAffectCallback
		{
			public void Execute(object source, object target, float value, RuleContext context, Rule rule)
			{
				TutorialManager.Instance.ActivateTutorialStep(RulesManager.instance.GetByName<TutorialStepDesc>(rule.message, true));
			}
		}

		public class CompleteTutorialStep : IAffectCallback
		{
			public void Execute(object source, object target, float value, RuleContext context, Rule rule)
			{
				TutorialManager.Instance.CompleteStepInBranch(rule.message);
			}
		}

		public class Unlock : IAffectCallback
		{
			public void Execute(object source, object target, float value, RuleContext context, Rule rule)
			{
				TutorialManager.Instance.Unlock(rule.message);
			}
		}
	}
}
