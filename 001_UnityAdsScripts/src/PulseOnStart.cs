/*
 * Pulses its targets once, when Unity calls Start on this component.
 */
using UnityEngine;

namespace Unity.Ads.Scripts
{
    public class PulseOnStart : MonoBehaviour
    {
        public PulseTargets pulseTargets;
 
        void Start()
        {
            pulseTargets.Pulse();
        }
    }
}
