/*
 * Draws an editor gizmo with a text label at either a fixed world position or a fraction along a
 * spline. A fixed position gets a one-unit vertical tick. A spline point gets a horizontal bar
 * four units long across the path direction, with the label at one end. The static Create methods
 * make a new GameObject carrying this component and set it up through the matching Initialize
 * overload.
 */
using UnityEngine;

class SplineGizmoHelper : MonoBehaviour
{
	Vector3 m_explicitPosition = new Vector3();

	float m_percent;
	Spline m_spline;
	string m_text;
	Color m_color;

	public void Initialize(Vector3 position, string text, Color color)
	{
		m_explicitPosition = position;
		m_text	= text;
		m_color	= color;
	}

	public void Initialize(Spline spline, float percent, string text, Color color)
	{
		m_spline = spline;
		m_percent = percent;
		m_text	= text;
		m_color	= color;
	}

	public static GameObject Create(Vector3 position, string text, Color color)
	{
		GameObject go = new GameObject("SplineGizmo " + text);
		SplineGizmoHelper helper = go.AddComponent<SplineGizmoHelper>();
		helper.Initialize(position, text, color);

		return go;
	}

	public static GameObject Create(Spline spline, float percent, string text, Color color)
	{
		GameObject go = new GameObject("SplineGizmo " + text);
		SplineGizmoHelper helper = go.AddComponent<SplineGizmoHelper>();
		helper.Initialize(spline, percent, text, color);

		return go;
	}

	void OnDrawGizmos() 
	{
		Vector3 position = new Vector3();
		Vector3 endPosition = new Vector3();
		Gizmos.color = m_color;

		if (m_spline != null)
		{
			m_percent = Mathf.Clamp(m_percent, 0.0f, 1.0f);
			position = iTween.PointOnPath(m_spline.m_controlPoints, m_percent);

			// The direction comes from a second sample 0.1 further along the path.
			Vector3 heading = iTween.PointOnPath(m_spline.m_controlPoints, m_percent + 0.1f) - position;
			heading = heading.normalized;

			Vector3 location =	position;
			endPosition	=		position;

			// Crossing with world up gives a horizontal direction at right angles to the path, so
			// the two lines together span 2 units to each side.
			Vector3 normal = Vector3.Cross(heading, Vector3.up);

			location	+= normal * 2.0f;
			endPosition	-= normal * 2.0f;

			Gizmos.DrawLine(position, location);
		}
		else
		{
			position = m_explicitPosition;
			endPosition = position;
			endPosition.y += 1.0f;
		}

		Gizmos.DrawLine(position, endPosition);

		TextGizmo.Draw(endPosition, m_text);
	}
}
