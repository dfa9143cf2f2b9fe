/*
 * On a pulse, destroys this whole GameObject; Unity removes it after the current update.
 */
using UnityEngine;

namespace Unity.Ads.Scripts
{
    public class DestroyOnPulse : CanReceivePulse
    {
        protected override void ActOnPulse()
        {
            Destroy(gameObject);
        }
    }
}
