/*
 * Forwards a pulse to its targets after delaySeconds. Each incoming pulse starts its own
 * coroutine, so two pulses produce two delayed relays.
 */
using System.Collections;
using UnityEngine;
 
namespace Unity.Ads.Scripts
{
    public class RelayPulse : CanReceivePulse
    {
        public float delaySeconds;
        public PulseTargets pulseTargets;
 
        protected override void ActOnPulse()
        {
            StartCoroutine(PulseAfterDelay());
        }
 
        IEnumerator PulseAfterDelay() {
            yield return new WaitForSeconds(delaySeconds);
            pulseTargets.Pulse();
        }
    }
}
