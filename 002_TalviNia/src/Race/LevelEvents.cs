using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One logged race event: its id, the distance along the track it belongs to, its values by key
/// (GameConst.LevelEventKeys) and its place in the log.
/// </summary>
public class LevelEvent
{
	public string ID;
	public float Progress;
	public Dictionary<string, object> MetaData;
	public int Index;

	public LevelEvent(string ID, float Progress, Dictionary<string, object> MetaData, int Index)
	{
		this.ID = ID;
		this.Progress = Progress;
		this.MetaData = MetaData ?? new Dictionary<string, object>();
		this.Index = Index;
	}
}

/// <summary>
/// How many events carried a key and how many of them the evaluator called a success.
/// </summary>
public class LevelEventStats
{
	public delegate bool SuccessfulEventEvaluator(object value);

	public int numSuccessfulEvents;
	public int numEvents;
}

/// <summary>
/// The racer's ordered log of race events (scores, inputs, checkpoints), used for scoring, ghosts
/// and rewinds. Events are found by id; logging an id again adds the values it does not have yet.
/// </summary>
public class LevelEventTracker : MonoBehaviour
{
	public class LevelEventData
	{
		public Dictionary<string, LevelEvent> m_levelEvents = new Dictionary<string, LevelEvent>();
	}

	/// <summary>
	/// Key under which GetLevelEventStats also counts all requested keys together.
	/// </summary>
	public const string ALL_KEYS = "TAKS";

	private LevelEventData m_data = new LevelEventData();
	private int m_nextIndex;

	public LevelEventData GetCurrentData()
	{
		return m_data;
	}

	public void AddLevelEvent(string id, float progress, Dictionary<string, object> metaData)
	{
		LevelEvent existing;
		if (m_data.m_levelEvents.TryGetValue(id, out existing))
		{
			foreach (KeyValuePair<string, object> pair in metaData)
			{
				if (!existing.MetaData.ContainsKey(pair.Key))
				{
					existing.MetaData.Add(pair.Key, pair.Value);
				}
			}
			return;
		}
		m_data.m_levelEvents.Add(id, new LevelEvent(id, progress, new Dictionary<string, object>(metaData), m_nextIndex++));
	}

	public LevelEvent RetrieveLevelEvent(string id)
	{
		LevelEvent levelEvent;
		m_data.m_levelEvents.TryGetValue(id, out levelEvent);
		return levelEvent;
	}

	/// <summary>
	/// The newest event holding the key, among indices from..to (to -1: no upper bound).
	/// </summary>
	public LevelEvent RetrieveMostRecentEventWithMetaType(string key, int from = 0, int to = -1)
	{
		LevelEvent found = null;
		foreach (LevelEvent levelEvent in m_data.m_levelEvents.Values)
		{
			if (levelEvent.Index >= from && (to == -1 || levelEvent.Index <= to) && levelEvent.MetaData.ContainsKey(key)
				&& (found == null || levelEvent.Index > found.Index))
			{
				found = levelEvent;
			}
		}
		return found;
	}

	/// <summary>
	/// Drops the events with indices from..to (to -1: to the end); later events keep their indices.
	/// </summary>
	public void RemoveEventsFromIndexToIndex(int from, int to = -1)
	{
		foreach (LevelEvent levelEvent in new List<LevelEvent>(m_data.m_levelEvents.Values))
		{
			if (levelEvent.Index >= from && (to == -1 || levelEvent.Index <= to))
			{
				m_data.m_levelEvents.Remove(levelEvent.ID);
			}
		}
	}

	/// <summary>
	/// The average of every value held under the keys (0 when there are none).
	/// </summary>
	public float RetrieveAverageScoreForLevel(string[] keys)
	{
		float total = 0f;
		int count = 0;
		foreach (LevelEvent levelEvent in m_data.m_levelEvents.Values)
		{
			foreach (string key in keys)
			{
				if (levelEvent.MetaData.ContainsKey(key))
				{
					total += Convert.ToSingle(levelEvent.MetaData[key]);
					count++;
				}
			}
		}
		return count > 0 ? total / count : 0f;
	}

	/// <summary>
	/// Per key, the count of events holding it and of those whose value the evaluator accepts; the
	/// keys together are counted under ALL_KEYS.
	/// </summary>
	public Dictionary<string, LevelEventStats> GetLevelEventStats(string[] keys, LevelEventStats.SuccessfulEventEvaluator evaluator)
	{
		Dictionary<string, LevelEventStats> stats = new Dictionary<string, LevelEventStats>();
		LevelEventStats all = new LevelEventStats();
		foreach (string key in keys)
		{
			LevelEventStats keyStats = new LevelEventStats();
			foreach (LevelEvent levelEvent in m_data.m_levelEvents.Values)
			{
				if (levelEvent.MetaData.ContainsKey(key))
				{
					keyStats.numEvents++;
					if (evaluator(levelEvent.MetaData[key]))
					{
						keyStats.numSuccessfulEvents++;
					}
				}
			}
			all.numEvents += keyStats.numEvents;
			all.numSuccessfulEvents += keyStats.numSuccessfulEvents;
			stats[key] = keyStats;
		}
		stats[ALL_KEYS] = all;
		return stats;
	}

	/// <summary>
	/// Copies of the events holding any of the keys, in log order.
	/// </summary>
	public List<LevelEvent> ExtractGhostDataEvents(string[] keys)
	{
		List<LevelEvent> events = new List<LevelEvent>();
		foreach (LevelEvent levelEvent in m_data.m_levelEvents.Values)
		{
			foreach (string key in keys)
			{
				if (levelEvent.MetaData.ContainsKey(key))
				{
					events.Add(new LevelEvent(levelEvent.ID, levelEvent.Progress, new Dictionary<string, object>(levelEvent.MetaData), levelEvent.Index));
					break;
				}
			}
		}
		events.Sort((a, b) => a.Index.CompareTo(b.Index));
		return events;
	}
}
