/*
 * Picks at wake-up how a 0..1 progress maps to a point. With more than two control points it
 * follows an iTween path through all of them; otherwise it lerps between the first two. In both
 * cases progress is first reshaped by animationCurve.
 */
using System;
using UnityEngine;
public class CameraSpline : Spline
{
	public AnimationCurve animationCurve;

	public Func<float, Vector3> GetPointOnSpline;

	private void Awake()
	{
		if (m_controlPoints.Length > 2)
		{
			GetPointOnSpline = GetPointOnPath;
		}
		else
		{
			GetPointOnSpline = GetPointOnLine;
		}
	}

	private Vector3 GetPointOnPath(float percent)
	{
		return iTween.PointOnPath(m_controlPoints, animationCurve.Evaluate(percent));
	}

	private Vector3 GetPointOnLine(float percent)
	{
		return Vector3.Lerp(m_controlPoints[0].position, m_controlPoints[1].position, animationCurve.Evaluate(percent));
	}
}
