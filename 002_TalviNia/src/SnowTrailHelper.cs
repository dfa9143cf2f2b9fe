/*
 * Scales snow-trail particle emission with the speed of whatever the parent's follow target is
 * attached to. Start collects all child particle systems, inactive ones included, and records
 * their starting emission rates in the same order, and Update pairs the two lists by index. The
 * speed model is looked up lazily once a target exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SnowTrailHelper : MonoBehaviour
{
    private SpeedModel m_speedModel;
    public float MinSpeed = 10;
    public float MaxSpeed = 100;
    public float MinParticleRate = 10;
    public float MaxParticleRate = 200;
    private List<ParticleSystem> m_particleSystems;
    private FollowTarget m_followTarget;
    private List<float> m_originalEmissionRates = new List<float>();

    // Use this for initialization
    private void Start ()
    {
        FindAllParticleSystems();

        // Grab a follow target
        var objParent = gameObject.transform.parent.gameObject;
        m_followTarget = objParent.GetComponent<FollowTarget>();

        // save original emission rates
        foreach (var system in m_particleSystems)
        {
            m_originalEmissionRates.Add(Convert.ToSingle(system.emissionRate));
        }
    }

    private void FindAllParticleSystems()
    {
        var children = gameObject.GetComponentsInChildren<ParticleSystem>(true);
        m_particleSystems = new List<ParticleSystem>(children);
    }

    // Update is called once per frame
	
    private void Update ()
    {
        if (m_followTarget.m_target != null)
        {
            if (m_speedModel == null)
            {
                var theTarget = m_followTarget.m_target.root.gameObject;
                m_speedModel = theTarget.GetComponent<MovementController>().SpeedModel;
            }
        }
        else
        {
            // Until there is a target, emission is left as it is.
            return;
        }

        float speed = m_speedModel.GetCurrentSpeed() * 3.6f;
        if (speed > MinSpeed)
        {
            int index = 0;
            foreach (var system in m_particleSystems)
            {
                system.enableEmission = true;

                float weight = (speed - MinSpeed) / (MaxSpeed - MinSpeed);

                weight = Mathf.Clamp(weight, 0f, 1f);

                // Example: speed 20 becomes 72, so the weight is (72-10)/90, about 0.69, and the
                // rate is about 10+0.69×190, or 141. Times 0.01 that is about 1.41, so each system
                // emits about 1.41 times its original rate.
                float scaledEmissionRate = Mathf.Lerp(MinParticleRate, MaxParticleRate, weight) * 0.01f;

                float newEmissionRate = m_originalEmissionRates[index] * scaledEmissionRate;

                // The rate is rounded to a whole number before it is assigned.
                system.emissionRate = Convert.ToInt32(newEmissionRate);

                index++;
            }
        }
        else
        {
            // At or below MinSpeed every system stops emitting.
            foreach (var system in m_particleSystems)
            {
                system.enableEmission = false;
            }
        }
    }
}
