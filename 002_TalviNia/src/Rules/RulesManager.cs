/*
 * Turns rules XML from Resources into record objects by reflection and runs rules against game
 * objects. An element picks a class in namespace Rules, and its attributes and child elements fill
 * that record's public fields. Any value that is not a string, enum, primitive or list of those is
 * taken as a record name and kept as a pending Reference. The pending references are retried after
 * each file is read, so a file may name records from files read later. RunRules takes each rule
 * that matches the event, checks its conditions and hands it to Execute. Execute applies the rule
 * through the game callbacks, the named affect table and status changes. Init must run before any
 * member that uses instance or callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;
using UnityEngine;

namespace Rules
{
	/// <summary>
	/// Reads the rules XML into records (element name = class name in namespace Rules, attributes and
	/// child elements = public fields), indexes them by type, name and id, and runs rules.
	/// </summary>
	public class RulesManager
	{
		public static RulesManager instance;

		public IGameCallbacks callbacks;
		public CallbackableTable<IAffectCallback> RulesAffectCallbacks = new CallbackableTable<IAffectCallback>(new List<IAffectCallback>());
		public CallbackableTable<ISearchCallback> SearchCallbacks = new CallbackableTable<ISearchCallback>(new List<ISearchCallback>(CommonSearchCallbacks.callbacks));
		public CallbackableTable<IConditionCallback> ConditionCallbacks = new CallbackableTable<IConditionCallback>(new List<IConditionCallback>(CommonConditionCallbacks.callbacks));
		public EaseLibrary EaseFunctionCallbacks = new EaseLibrary();
		public List<string> SoundAlterCallbackNames = new List<string>();

		private Dictionary<string, RulesFile> m_files = new Dictionary<string, RulesFile>();
		private Dictionary<Type, List<object>> m_all = new Dictionary<Type, List<object>>();
		private Dictionary<Type, Dictionary<string, object>> m_byName = new Dictionary<Type, Dictionary<string, object>>();
		private Dictionary<Type, Dictionary<int, object>> m_byID = new Dictionary<Type, Dictionary<int, object>>();
		// Names given where a record is expected; set once a record of that name has been read.
		private List<Reference> m_references = new List<Reference>();

		private class Reference
		{
			public object owner;
			public FieldInfo field;
			public IList list;
			public int index;
			public Type type;
			public string name;
		}

		public static void Init(IGameCallbacks gameCallbacks)
		{
			instance = new RulesManager();
			instance.callbacks = gameCallbacks;
		}

		public static RulesManager Instance()
		{
			return instance;
		}

		public static RulesMixin GetRulesMixin(GameObject gameObject)
		{
			return instance.callbacks.GetRulesMixin(gameObject);
		}

		/// <summary>
		/// Reads a rules file (path under Resources, e.g. "Data/files.xml") once; a missing file is
		/// reported through the callbacks and gives an empty file.
		/// </summary>
		public RulesFile ReadXMLFile(string path)
		{
			RulesFile file;
			// The file is cached before it is loaded, so a missing path reports an error only
			// once; after that the same empty file is returned.
			if (m_files.TryGetValue(path, out file))
			{
				return file;
			}
			file = new RulesFile();
			m_files[path] = file;
			// The extension is dropped because Resources.Load takes paths without one, e.g.
			// "Data/files.xml" loads "Data/files".
			int dot = path.LastIndexOf('.');
			TextAsset asset = Resources.Load(dot > 0 ? path.Substring(0, dot) : path) as TextAsset;
			if (asset == null)
			{
				callbacks.Error("Rules file not found: " + path);
				return file;
			}
			Fill(file, XDocument.Parse(asset.text).Root);
			// References that still find no record stay in the list, so a later file can still
			// satisfy them.
			m_references.RemoveAll(Resolve);
			return file;
		}

		public List<T> GetAllOfType<T>()
		{
			List<T> result = new List<T>();
			List<object> all;
			if (m_all.TryGetValue(typeof(T), out all))
			{
				foreach (object o in all)
				{
					result.Add((T)o);
				}
			}
			return result;
		}

		public T GetByName<T>(string name, bool reportMissing = true)
		{
			object o = Find(typeof(T), name);
			if (o == null && reportMissing)
			{
				callbacks.Error("No " + typeof(T).Name + " named " + name);
			}
			return (T)o;
		}

		public T GetByID<T>(int id)
		{
			Dictionary<int, object> ids;
			object o;
			// An unknown type or id gives default(T) without reporting anything, unlike GetByName.
			return m_byID.TryGetValue(typeof(T), out ids) && ids.TryGetValue(id, out o) ? (T)o : default(T);
		}

		public float EvaluateEaseFunction(string name, float from, float to, float t)
		{
			// t is clamped first, so t = 1.7 gives the value at 1. Example: easeInQuad from 10 to
			// 20 at t = 0.5 gives 10 + 10 × 0.25 = 12.5.
			return from + (to - from) * EaseFunctionCallbacks.Evaluate(name, Mathf.Clamp01(t));
		}

		/// <summary>
		/// Runs the rules of a list that answer this event: their conditions, then their affects.
		/// </summary>
		public void RunRules(List<Rule> rules, string eventName, object source, object target, RuleContext context)
		{
			if (rules == null)
			{
				return;
			}
			// The loop runs over a copy, so affects that change this list during the run don't
			// break the enumeration.
			foreach (Rule rule in rules.ToArray())
			{
				if (rule.eventName != eventName)
				{
					continue;
				}
				// Each matching rule gets its own context that chains to the caller's context.
				RuleContext ctx = new RuleContext(context, eventName, source, target);
				if (rule.conditions == null || rule.conditions.Evaluate(rule.name, target, source, ctx))
				{
					Execute(rule, source, target, ctx);
				}
			}
		}

		private void Execute(Rule rule, object source, object target, RuleContext context)
		{
			List<object> targets = new List<object>();
			if (rule.search != null)
			{
				// The search starts from the event's target and may return many objects or none;
				// without a search, only the target itself is affected.
				targets = SearchCallbacks.Get(rule.search.type).Evaluate(rule.search, target, targets, rule.search.first);
			}
			else
			{
				targets.Add(target);
			}
			foreach (object t in targets)
			{
				// The game's TriggerAffect is called for every target, whether or not the rule
				// names an affect.
				callbacks.TriggerAffect(source, t, rule.value, context, rule);
				if (!string.IsNullOrEmpty(rule.affect))
				{
					RulesAffectCallbacks.Get(rule.affect).Execute(source, t, rule.value, context, rule);
				}
				if (rule.addStatus.Count + rule.removeStatus.Count > 0)
				{
					RulesMixin mixin = callbacks.GetRulesMixin(t);
					// Removals run before additions, so a rule that both removes and adds the same
					// status leaves it added.
					foreach (Status s in rule.removeStatus)
					{
						mixin.RemoveStatus(s);
					}
					foreach (Status s in rule.addStatus)
					{
						mixin.AddStatus(s, source, t);
					}
				}
				if (rule.spawnObject != null)
				{
					callbacks.SpawnObject(source, t, rule.value, context, rule, rule.spawnObject);
				}
			}
		}

		private object Find(Type type, string name)
		{
			// Every registered type that can be assigned to the requested type is searched, so
			// asking for a base class also finds records of its subclasses. If several types share
			// a name, the first one met in the dictionary's order wins.
			foreach (KeyValuePair<Type, Dictionary<string, object>> names in m_byName)
			{
				object o;
				if (name != null && type.IsAssignableFrom(names.Key) && names.Value.TryGetValue(name, out o))
				{
					return o;
				}
			}
			return null;
		}

		private bool Resolve(Reference r)
		{
			object o = Find(r.type, r.name);
			if (o == null)
			{
				return false;
			}
			if (r.list != null)
			{
				r.list[r.index] = o;
			}
			else
			{
				r.field.SetValue(r.owner, o);
			}
			return true;
		}

		private void Register(object record)
		{
			Type type = record.GetType();
			if (!m_all.ContainsKey(type))
			{
				m_all[type] = new List<object>();
				m_byName[type] = new Dictionary<string, object>();
				m_byID[type] = new Dictionary<int, object>();
			}
			m_all[type].Add(record);
			FieldInfo name = type.GetField("name");
			string n = name != null ? name.GetValue(record) as string : null;
			// For a repeated name, the first record of that type is kept for lookups. For a
			// repeated id, the later record replaces the earlier one.
			if (n != null && !m_byName[type].ContainsKey(n))
			{
				m_byName[type][n] = record;
			}
			FieldInfo id = type.GetField("id");
			if (id != null && id.FieldType == typeof(int))
			{
				m_byID[type][(int)id.GetValue(record)] = record;
			}
		}

		// ---- XML to records ----

		private void Fill(object record, XElement e)
		{
			Type type = record.GetType();
			foreach (XAttribute a in e.Attributes())
			{
				// Field throws when the record has no field of the attribute's name, so an unknown
				// attribute stops the whole read.
				FieldInfo f = Field(type, a.Name.LocalName);
				f.SetValue(record, FromText(f.FieldType, a.Value, record, f));
			}
			IList items = record as IList;
			foreach (XElement child in e.Elements())
			{
				// For a record that is itself a list, such as RulesFile, a child element with no
				// matching field becomes a list item instead.
				if (items != null && type.GetField(child.Name.LocalName) == null)
				{
					items.Add(FromElement(ItemType(type), child));
					continue;
				}
				FieldInfo f = Field(type, child.Name.LocalName);
				f.SetValue(record, FromElement(f.FieldType, child));
			}
		}

		private object FromElement(Type type, XElement e)
		{
			if (IsText(type))
			{
				return FromText(type, e.Value, null, null);
			}
			object record = Read(RecordType(e.Name.LocalName, type), e);
			Register(record);
			return record;
		}

		private object Read(Type type, XElement e)
		{
			object record = Activator.CreateInstance(type);
			Fill(record, e);
			return record;
		}

		private object FromText(Type type, string text, object owner, FieldInfo field)
		{
			if (type == typeof(string))
			{
				return text;
			}
			if (type.IsEnum)
			{
				return Enum.Parse(type, text, true);
			}
			if (type.IsPrimitive)
			{
				// The invariant culture makes "1.5" read as one and a half on any machine locale.
				return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
			}
			Type itemType = ItemType(type);
			if (itemType != null)
			{
				IList list = (IList)Activator.CreateInstance(type);
				// Comma lists are split and empty parts dropped, so "a, b," gives two items, each
				// trimmed.
				foreach (string part in text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				{
					if (IsText(itemType))
					{
						list.Add(FromText(itemType, part.Trim(), null, null));
					}
					else
					{
						// A null placeholder holds the item's index, so the record found later
						// drops into the right slot.
						m_references.Add(new Reference { list = list, index = list.Add(null), type = itemType, name = part.Trim() });
					}
				}
				return list;
			}
			// This null is stored in the field by Fill first; Resolve then overwrites it with the
			// named record when one exists.
			m_references.Add(new Reference { owner = owner, field = field, type = type, name = text });
			return null;
		}

		private static FieldInfo Field(Type type, string name)
		{
			FieldInfo f = type.GetField(name);
			if (f == null)
			{
				throw new Exception(type.Name + " has no field " + name);
			}
			return f;
		}

		private static bool IsText(Type type)
		{
			return type == typeof(string) || type.IsEnum || type.IsPrimitive;
		}

		private static Type ItemType(Type type)
		{
			// The base types are walked, so RulesFile, which derives from List<object>, yields
			// object as its item type.
			for (Type t = type; t != null; t = t.BaseType)
			{
				if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				{
					return t.GetGenericArguments()[0];
				}
			}
			return null;
		}

		private static Type RecordType(string elementName, Type expected)
		{
			// A dotted element name refers to a nested class, e.g. "A.B" looks up "Rules.A+B".
			Type named = typeof(RulesManager).Assembly.GetType("Rules." + elementName.Replace('.', '+'));
			// A named class is used only when it fits the expected type; otherwise the expected
			// type is created.
			Type type = named != null && expected.IsAssignableFrom(named) ? named : expected;
			if (type == typeof(object))
			{
				throw new Exception("Unknown rules record " + elementName);
			}
			return type;
		}
	}

	/// <summary>
	/// What a rules file holds besides its records: the files it includes.
	/// </summary>
	public class RulesFile : List<object>
	{
		public List<IncludeFile> includes = new List<IncludeFile>();
	}

	public class IncludeFile
	{
		public string href;
	}

	/// <summary>
	/// Callbacks looked up by their class name, as the XML names them.
	/// </summary>
	public class CallbackableTable<T>
	{
		private Dictionary<string, T> m_table = new Dictionary<string, T>();

		public CallbackableTable(List<T> callbacks)
		{
			foreach (T c in callbacks)
			{
				// Entries are keyed by the callback's runtime class name, so two callbacks of the
				// same class leave only the last one.
				m_table[c.GetType().Name] = c;
			}
		}

		public T Get(string name)
		{
			T c;
			if (!m_table.TryGetValue(name, out c))
			{
				throw new Exception("No rules callback named " + name);
			}
			return c;
		}
	}

	/// <summary>
	/// Named ease curves over 0..1; an empty or unknown name is linear.
	/// </summary>
	public class EaseLibrary
	{
		private Dictionary<string, Func<float, float>> m_functions = new Dictionary<string, Func<float, float>>
		{
			{ "easeInQuad", t => t * t },
			{ "easeOutQuad", t => t * (2f - t) },
			{ "easeInOutQuad", t => t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t) },
			{ "easeInCubic", t => t * t * t },
			{ "easeOutCubic", t => 1f - (1f - t) * (1f - t) * (1f - t) },
			{ "easeInOutSine", t => 0.5f - 0.5f * Mathf.Cos(t * Mathf.PI) },
		};

		public float Evaluate(string name, float t)
		{
			Func<float, float> f;
			return name != null && m_functions.TryGetValue(name, out f) ? f(t) : t;
		}
	}
}
