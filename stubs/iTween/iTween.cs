// Stand-in for iTween (tween plug-in): path maths (Catmull-Rom through the points, like iTween); FadeUpdate draws nothing.
using System;
using UnityEngine;

public class iTween
{
	public static Vector3 PointOnPath(Transform[] path, float percent)
	{
		return PointOnPath(Positions(path), percent);
	}

	// Percent is held within 0..1, so points past the end stay on the last point.
	public static Vector3 PointOnPath(Vector3[] path, float percent)
	{
		return Interp(ControlPoints(path), Mathf.Clamp01(percent));
	}

	public static float PathLength(Vector3[] path)
	{
		Vector3[] points = ControlPoints(path);
		Vector3 prev = Interp(points, 0f);
		int steps = path.Length * 20;
		float length = 0f;
		for (int i = 1; i <= steps; i++)
		{
			Vector3 next = Interp(points, (float)i / steps);
			length += Vector3.Distance(prev, next);
			prev = next;
		}
		return length;
	}

	public static void FadeUpdate(GameObject target, float alpha, float time)
	{
	}

	static Vector3[] Positions(Transform[] path)
	{
		Vector3[] points = new Vector3[path.Length];
		for (int i = 0; i < path.Length; i++)
		{
			points[i] = path[i].position;
		}
		return points;
	}

	// The path with an extra point mirrored at each end; a closed path wraps round instead.
	static Vector3[] ControlPoints(Vector3[] path)
	{
		int n = path.Length + 2;
		Vector3[] p = new Vector3[n];
		Array.Copy(path, 0, p, 1, path.Length);
		p[0] = p[1] + (p[1] - p[2]);
		p[n - 1] = p[n - 2] + (p[n - 2] - p[n - 3]);
		if (p[1] == p[n - 2])
		{
			p[0] = p[n - 3];
			p[n - 1] = p[2];
		}
		return p;
	}

	static Vector3 Interp(Vector3[] p, float t)
	{
		int sections = p.Length - 3;
		int i = Mathf.Min(Mathf.FloorToInt(t * sections), sections - 1);
		float u = t * sections - i;
		Vector3 a = p[i], b = p[i + 1], c = p[i + 2], d = p[i + 3];
		return 0.5f * ((-a + 3f * b - 3f * c + d) * (u * u * u) + (2f * a - 5f * b + 4f * c - d) * (u * u) + (-a + c) * u + 2f * b);
	}
}
