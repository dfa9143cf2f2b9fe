// Stand-in for NGUI (UI plug-in): tweens (linear, on frame time while enabled) and the spring mover.
using System;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Style { Once, Loop, PingPong }

	public Style style = Style.Once;
	public float duration = 1f;
	private float m_factor;
	private float m_direction = 1f;

	public float tweenFactor
	{
		get { return m_factor; }
	}

	protected abstract void OnUpdate(float factor);

	public void Sample(float factor)
	{
		OnUpdate(Mathf.Clamp01(factor));
	}

	void Update()
	{
		m_factor += (duration > 0f ? Time.deltaTime / duration : 1f) * m_direction;
		if (style == Style.Loop && m_factor > 1f)
		{
			m_factor -= (float)Math.Floor(m_factor);
		}
		else if (style == Style.PingPong && (m_factor > 1f || m_factor < 0f))
		{
			m_factor = m_factor > 1f ? 2f - m_factor : -m_factor;
			m_direction = -m_direction;
		}
		// Finishing only disables the tweener in this stub. NGUI's also calls its finished
		// delegate and event receiver.
		if (style == Style.Once && (m_factor > 1f || m_factor < 0f))
		{
			m_factor = Mathf.Clamp01(m_factor);
			Sample(m_factor);
			enabled = false;
			return;
		}
		Sample(m_factor);
	}

	// Back to the start of the current direction, as NGUI's Reset.
	public void Reset()
	{
		m_factor = m_direction < 0f ? 1f : 0f;
		Sample(m_factor);
	}

	public void Play(bool forward)
	{
		m_direction = forward ? 1f : -1f;
		enabled = true;
	}

	public static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.duration = duration;
		comp.m_factor = 0f;
		comp.m_direction = 1f;
		comp.style = Style.Once;
		comp.enabled = true;
		return comp;
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float factor)
	{
		transform.localPosition = Vector3.Lerp(from, to, factor);
	}

	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
	{
		TweenPosition comp = UITweener.Begin<TweenPosition>(go, duration);
		comp.from = go.transform.localPosition;
		comp.to = pos;
		if (duration <= 0f)
		{
			comp.Sample(1f);
			comp.enabled = false;
		}
		return comp;
	}
}

public class TweenRotation : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float factor)
	{
		transform.localRotation = Quaternion.Slerp(Quaternion.Euler(from), Quaternion.Euler(to), factor);
	}
}

public class SpringPosition : MonoBehaviour
{
	public Vector3 target = Vector3.zero;
	public float strength = 10f;

	// NGUI's spring: each millisecond of the frame closes 0.1% x strength of the remaining gap.
	void Update()
	{
		double ms = Math.Round(Math.Min(Time.deltaTime, 1f) * 1000f);
		float t = 1f - (float)Math.Pow(1.0 - Math.Min(0.001 * strength, 1.0), ms);
		transform.localPosition = Vector3.Lerp(transform.localPosition, target, t);
		if (Vector3.SqrMagnitude(target - transform.localPosition) < 0.0001f)
		{
			transform.localPosition = target;
			enabled = false;
		}
	}

	public static SpringPosition Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPosition sp = go.GetComponent<SpringPosition>();
		if (sp == null) sp = go.AddComponent<SpringPosition>();
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}
}
