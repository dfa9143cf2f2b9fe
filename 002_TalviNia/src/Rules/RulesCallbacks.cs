/*
 * Interfaces through which the rules engine reaches the host game: callbacks that apply an affect,
 * score a condition, run a search and create objects, plus one broad host interface for names,
 * stats, spawning, logging and status changes. Targets are passed as object, so implementations
 * must cast them to their own types.
 */
using System.Collections.Generic;

namespace Rules
{
    public interface IAffectCallback
    {
        void Execute(object source, object target, float value, RuleContext context, Rule rule);
    }

    public interface IConditionCallback
    {
        /// <summary>
        /// Returns a float rather than a bool; foundStatus is passed by ref, so the callback may
        /// replace the list, not just add to it.
        /// </summary>
        float Evaluate(Condition condition, object conditionTarget, object self, ref List<StatusInstance> foundStatus, RuleContext context);
    }

    public interface ISearchCallback
    {
        /// <summary>
        /// Takes the list found so far and returns a list of the same type.
        /// </summary>
        List<object> Evaluate(Search search, object searchTarget, List<object> found, bool first);
    }

    public interface IObjectCreator<T>
    {
        T Create();
    }

    public interface IGameCallbacks
    {
        string GetLocalizedStringByLocID(string locID);
        string GetDebugName(object target);
        object GetGameObjectByName(object source, string name);
        void Log(string s);
        void Error(string s);
        float GetPower(object target);
        float GetMaxHealth(object target);
        int GetLevel(object target);
        int GetNumberAquired(object target, string name);
        string GetObjectName(object target);
        bool IsMissionComplete(object target, string name);
        object GetInstanceController(object target);
        object FindChildWithName(object obj, string name);
        object GetCreator(object target);
        Object GetObjectDefinition(object target);
        int GetTickCount();
        void TriggerAffect(object source, object target, float value, RuleContext context, Rule rule);
        object SpawnObject(object source, object target, float value, RuleContext context, Rule rule, Object spawnObject);
        /// <summary>
        /// OnStartCall and OnEndCall share the callID, which lets an implementation pair each start
        /// with its end.
        /// </summary>
        void OnStartCall(int callID, object contextData);
        void OnEndCall(int callID, bool isTickEvent);
        RulesMixin GetRulesMixin(object gameObject);
        /// <summary>
        /// Four status hooks, for added, removed, updated and restored, each receive the RulesMixin
        /// and the StatusInstance.
        /// </summary>
        void OnStatusAdded(RulesMixin rm, StatusInstance si);
        void OnStatusRemoved(RulesMixin rm, StatusInstance si);
        void OnStatusUpdated(RulesMixin rm, StatusInstance si);
        void OnStatusRestored(RulesMixin rm, StatusInstance si);
    }
}
