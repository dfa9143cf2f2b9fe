/*
 * Moves a pointer object toward this medal when it is selected. Select records the pointer's
 * current position and derives a travel time from distance and speed. Update then interpolates
 * toward the target that was fixed in Start. Deselect stops the movement and leaves the pointer
 * where it is.
 */
using UnityEngine;

//This class expects to be a ModuleContext
public class SelectableMedalWidget : ModuleContext
{

    public int m_missionID;

    public Vector3 m_pointerOffsetPosition = Vector3.zero;

    public GameObject m_pointer;
    public float m_pointerMovementSpeed = 10.0f;

    private float m_moveTime = 0.0f;
    private float m_moveTimer = 0.0f;

    private Vector3 m_initialPosition = Vector3.zero;
    private Vector3 m_finalPosition = Vector3.zero;

    private bool m_selected = false;
    
    public void Start()
    {
        // The target is computed once here, so moving the widget afterwards does not move the
        // target.
        m_finalPosition = transform.position + m_pointerOffsetPosition;
    }

    public void Update()
    {
        //lerp something
        if(m_selected)
        {
            m_moveTimer += Time.deltaTime;
            // Lerp clamps t to 1, so after m_moveTime seconds the pointer stays at the target for
            // as long as the medal remains selected.
            m_pointer.transform.position = Vector3.Lerp(m_initialPosition, m_finalPosition, (m_moveTimer / m_moveTime));
        }
    }

    public void Deselect()
    {
        m_selected = false;
        m_moveTime = 0.0f;
        m_moveTimer = 0.0f;
    }

    public void Select()
    {
        if(!m_selected && m_pointer != null)
        {
            m_selected = true;
            m_initialPosition = m_pointer.transform.position;
            // Example: a distance of 5 units at speed 10 gives a travel time of 0.5 seconds.
            m_moveTime = (m_finalPosition - m_initialPosition).magnitude / (m_pointerMovementSpeed);
            m_moveTimer = 0.0f;
        }
    }

    public void OnDrawGizmos()
    {
        Debug.DrawLine(transform.position, transform.position + m_pointerOffsetPosition);
    }
}
