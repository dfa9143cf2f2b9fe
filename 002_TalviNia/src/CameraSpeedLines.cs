using System;
using UnityEngine;

public class CameraSpeedLines : MonoBehaviour
{
    private SpeedModel m_speedModel;
    public float MinSpeed = 10;
    public float MaxSpeed = 100;
    public float MinParticleRate = 2;
    public float MaxParticleRate = 150;
    private GameObject m_effectObj;
    private ParticleSystem m_particleSystem;
    private CameraController m_cameraController;

    // Use this for initialization
    private void Start ()
    {
        var childTransform = gameObject.transform.GetChild(0);
        m_effectObj = childTransform.gameObject;
        m_particleSystem = m_effectObj.GetComponent<ParticleSystem>();
    }

    // Update is called once per frame
	
    private void Update ()
    {
        // Lazy find the player speed model
        if (m_speedModel == null && Singleton<LevelManager>.Instance.MainPlayer != null)
        {
            m_speedModel = Singleton<LevelManager>.Instance.MainPlayer.GetComponent<MovementController>().SpeedModel;
        }

        // Lazy find camera controller
        if (m_cameraController == null)
        {
            // We gotta get a grandparent of this object
            m_cameraController = gameObject.transform.parent.gameObject.GetComponent<CameraController>();
        }

        if (m_speedModel == null || m_cameraController == null)
        {
            // No speed model? No speed lines.
            m_particleSystem.enableEmission = false;
            return;
        }

        // Check if camera policy is racecam, if not, don't do anything
        var cameraPolicy = m_cameraController.GetCurrentCameraPolicy();
        if (cameraPolicy == null || cameraPolicy.CameraPolicy == null || string.IsNullOrEmpty(cameraPolicy.CameraPolicy.name) || !cameraPolicy.CameraPolicy.name.Equals("raceCam"))
        {
            // Clearing removes particles already alive, so lines vanish at once when leaving the
            // race camera.
            m_particleSystem.Clear();
            m_particleSystem.enableEmission = false;
            return;
        }
        
        // Ok to show particles
        float speed = 0.0f;
        if(m_speedModel != null)
        {
            // Speed is multiplied by 3.6, converting m/s to km/h, so MinSpeed and MaxSpeed are in
            // km/h.
            speed = m_speedModel.GetCurrentSpeed() * 3.6f;
        }

        if (speed > MinSpeed)
        {
            m_particleSystem.enableEmission = true;
        }
        else
        {
            m_particleSystem.enableEmission = false;

        }

        if (m_particleSystem.enableEmission)
        {
            // Example: at 55 km/h with the defaults 10 and 100, weight is 0.5 and the rate is 76
            // particles per second.
            float weight = (speed - MinSpeed) / (MaxSpeed - MinSpeed);

            weight = Mathf.Clamp(weight, 0f, 1f);

            float particleRate = Mathf.Lerp(MinParticleRate, MaxParticleRate, weight);
            
            m_particleSystem.emissionRate = particleRate;
        }
    }
}
