/*
 * Serializable list of pulse receivers. Pulse calls each entry in order, skipping empty or
 * destroyed slots.
 */
using System;
using UnityEngine;
 
namespace Unity.Ads.Scripts
{
    [Serializable]
    public class PulseTargets
    {
        public CanReceivePulse[] targets;
 
        public void Pulse()
        {
            foreach (var t in targets)
            {
                if (t != null)
                    t.Pulse();
            }
        }
    }
}
