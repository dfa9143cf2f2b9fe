/*
 * Waits m_delay seconds of frame time, then activates the target object and plays its Animation
 * once; the countdown uses up m_delay itself, and m_hasPlayed blocks any replay afterwards.
 */
using UnityEngine;

public class AnimationDelayTimer : MonoBehaviour
{
    public GameObject m_AnimatedObj;
    private Animation m_anim;
    public float m_delay;
    private bool m_hasPlayed;
    
	// Use this for initialization
	void Start ()
    {
        m_anim = m_AnimatedObj.GetComponent<Animation>();

        if(!m_anim)
        {
            Debug.Log("Could Not Find Animation Component On The Given GameObject");
        }
	}
	
	// Update is called once per frame
	void Update ()
    {
	    if(m_delay > 0)
        {
            m_delay -= Time.deltaTime;
        }
        else if(!m_hasPlayed)
        {
            // The object is activated before Play so that an object that starts inactive can still
            // run its animation.
            m_AnimatedObj.SetActive(true);
            m_anim.Play();
            m_hasPlayed = true;
        }
	}
}
