using UnityEngine;
using System.Collections.Generic;

using Rules;

/// <summary>
/// Plays a queue of eased spans one after another, exposing the current eased value.
/// </summary>
public class EaseHelper 
{
	public class EaseSpan
	{
		public float from;
		public float to;
		public float duration;
		public string easeType = string.Empty;
	}

	private Queue<EaseSpan> m_sequence = new Queue<EaseSpan>(32);

	private float m_timer;
	private float m_value;

	public delegate void EaseSequenceEvent();
	public EaseSequenceEvent m_onCompleteCallback;

	static private RulesManager m_rulesManager;

	public EaseHelper()
	{
		// The rules manager is stored statically, so every new helper overwrites the shared
		// reference.
		m_rulesManager = RulesManager.Instance();
	}

	public float Value
	{
		get { return m_value; }
	}

	public void AddCallbackOnSequenceComplete(EaseSequenceEvent onCompleteCallback)
	{
		m_onCompleteCallback = onCompleteCallback;
	}

	public void AddSpan(float fromVal, float toVal, float duration, string easeType)
	{
		EaseSpan span = new EaseSpan();
		m_sequence.Enqueue(span);
		span.from		= fromVal;
		span.to			= toVal;
		span.duration	= duration;
		span.easeType	= easeType;
	}

	public void Reset()
	{
		m_sequence.Clear();
		
		m_timer		= 0.0f;
		m_value		= 0.0f;

		m_onCompleteCallback = null;
	}

	public void Update(float time) 
	{
		if (m_sequence.Count > 0)
		{
			EaseSpan span = m_sequence.Peek();
			// The value is evaluated before the timer advances, so each span starts at exactly its
			// from value and reports one frame behind. A zero duration span is already at its end.
			m_value = m_rulesManager.EvaluateEaseFunction(span.easeType, span.from, span.to, span.duration > 0.0f ? m_timer / span.duration : 1.0f);

			m_timer	+= time;

			// Leftover time is dropped when a span ends rather than carried into the next one; a
			// zero duration span still lasts one update.
			if (m_timer > span.duration)
			{
				m_sequence.Dequeue();
				m_timer = 0.0f;
				
				// The last span ends on its to value; an earlier one hands over to the next span's from.
				if (m_sequence.Count == 0)
				{
					m_value = m_rulesManager.EvaluateEaseFunction(span.easeType, span.from, span.to, 1.0f);
				}

				// The callback fires only when the last span is removed, not per span.
				if (m_sequence.Count == 0 && m_onCompleteCallback != null)
				{
					m_onCompleteCallback();
				}
			}
		}	
	}
}
