/*
 * Runs timed steps one after another. Each item's startFunc runs when the item becomes current,
 * and its endFunc runs once its duration has passed, after which the next queued item starts. The
 * class is not a component, so its owner must call Update every frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class FunctionSequence
{
	public delegate void SequenceFunction();

	public class SequenceItem
	{
		public SequenceItem( FunctionSequence.SequenceFunction startFunc , FunctionSequence.SequenceFunction endFunc , float duration )
		{
			this.startFunc = startFunc;
			this.endFunc = endFunc;
			this.duration = duration;
		}

		public SequenceFunction startFunc;

		public SequenceFunction endFunc;

		public float duration;
	}

	private FunctionSequence.SequenceItem m_currentFunctionSequence;

	private float m_functionSequenceTimer;

	private Queue<FunctionSequence.SequenceItem> m_functionSequenceQueue = new Queue<FunctionSequence.SequenceItem>();

	public void Update()
	{
		if (m_currentFunctionSequence != null)
		{
			this.m_functionSequenceTimer += Time.deltaTime;
			// Uses a strict comparison and resets the timer to zero, so leftover time is dropped.
			// A duration of 1 with 0.4 s frames ends on the third frame, at 1.2 s.
			if (m_currentFunctionSequence.duration < this.m_functionSequenceTimer)
			{
				this.m_functionSequenceTimer = 0f;
				if (m_currentFunctionSequence.endFunc != null)
				{
					m_currentFunctionSequence.endFunc();
				}
				m_currentFunctionSequence = null;
				if (m_functionSequenceQueue.Count > 0)
				{
					m_currentFunctionSequence = this.m_functionSequenceQueue.Dequeue();
					if (m_currentFunctionSequence.startFunc != null)
					{
						m_currentFunctionSequence.startFunc();
					}
				}
			}
		}
	}

	public void Queue( SequenceItem sequence )
	{
		// With nothing running, the item starts at once, and startFunc is called before Queue
		// returns.
		if (m_currentFunctionSequence == null)
		{
			m_currentFunctionSequence = sequence;
			if (m_currentFunctionSequence.startFunc != null)
			{
				m_currentFunctionSequence.startFunc();
			}
			this.m_functionSequenceTimer = 0f;
		}
		else
		{
			this.m_functionSequenceQueue.Enqueue( sequence );
		}
	}
}
