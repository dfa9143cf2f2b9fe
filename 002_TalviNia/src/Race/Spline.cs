using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A path through its control points (iTween's curve). Positions along it are fractions 0..1 of the
/// curve, which the race treats as fractions of PathLength.
/// </summary>
public class Spline : MonoBehaviour
{
	/// <summary>
	/// Spacing of the cached points, in world units.
	/// </summary>
	private const float POINT_SPACING = 2f;

	public Transform[] m_controlPoints = new Transform[0];

	private List<Vector3> m_cachedPoints;
	private Vector3 m_cachedFirst;
	private Vector3 m_cachedLast;

	public float PathLength
	{
		get { return iTween.PathLength(GetControlPositions()); }
	}

	/// <summary>
	/// The fraction of the path that a distance along it covers, held within 0..1.
	/// </summary>
	public float GetPercentage(float distance)
	{
		float length = PathLength;
		return length > 0f ? Mathf.Clamp01(distance / length) : 0f;
	}

	/// <summary>
	/// Points along the curve about POINT_SPACING apart, first and last control point included;
	/// made again when the spline's end points have moved (its track node was placed).
	/// </summary>
	public List<Vector3> GetCachedDistancePoints()
	{
		Transform last = m_controlPoints[m_controlPoints.Length - 1];
		if (m_cachedPoints == null || m_cachedFirst != m_controlPoints[0].position || m_cachedLast != last.position)
		{
			int count = Mathf.Max(2, Mathf.CeilToInt(PathLength / POINT_SPACING) + 1);
			m_cachedPoints = new List<Vector3>(count);
			for (int i = 0; i < count; i++)
			{
				m_cachedPoints.Add(iTween.PointOnPath(m_controlPoints, (float)i / (count - 1)));
			}
			m_cachedFirst = m_controlPoints[0].position;
			m_cachedLast = last.position;
		}
		return m_cachedPoints;
	}

	/// <summary>
	/// The point of the path nearest to position (closestPoint) and its fraction of the path
	/// (closestDistance); returns the index of the cached point before it. The search runs forward
	/// from startIndex, and from the start when the position lies behind that index (a rewind).
	/// </summary>
	public int GetClosestPointOnPath(Vector3 position, int startIndex, out Vector3 closestPoint, out float closestDistance)
	{
		List<Vector3> points = GetCachedDistancePoints();
		int from = Mathf.Clamp(startIndex, 0, points.Count - 2);
		int best = SearchFrom(points, from, position, out closestPoint, out closestDistance);
		if (from > 0 && closestDistance * (points.Count - 1) <= from)
		{
			best = SearchFrom(points, 0, position, out closestPoint, out closestDistance);
		}
		return best;
	}

	private static int SearchFrom(List<Vector3> points, int from, Vector3 position, out Vector3 closestPoint, out float closestDistance)
	{
		int best = from;
		float bestSqr = float.MaxValue;
		closestPoint = points[from];
		closestDistance = 0f;
		for (int i = from; i < points.Count - 1; i++)
		{
			Vector3 ab = points[i + 1] - points[i];
			float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(position - points[i], ab) / ab.sqrMagnitude) : 0f;
			Vector3 p = points[i] + ab * t;
			if ((position - p).sqrMagnitude < bestSqr)
			{
				bestSqr = (position - p).sqrMagnitude;
				best = i;
				closestPoint = p;
				closestDistance = (i + t) / (points.Count - 1);
			}
		}
		return best;
	}

	private Vector3[] GetControlPositions()
	{
		Vector3[] positions = new Vector3[m_controlPoints.Length];
		for (int i = 0; i < positions.Length; i++)
		{
			positions[i] = m_controlPoints[i].position;
		}
		return positions;
	}
}
