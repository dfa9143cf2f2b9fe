/*
 * Base for components that act on a pulse: Pulse is ignored while this component is disabled,
 * otherwise it runs the subclass's ActOnPulse.
 */
using UnityEngine;

namespace Unity.Ads.Scripts
{
    public abstract class CanReceivePulse : MonoBehaviour
    {
        public void Pulse()
        {
            if (!enabled)
                return;
            ActOnPulse();
        }
 
        protected abstract void ActOnPulse();
 
        void Update()
        {
        }
    }
 
    public class ActivateOnPulse : CanReceivePulse
    {
        protected override void ActOnPulse()
        {
            // This checks the component's own enabled flag, not its GameObject's, so an inactive
            // object can still be switched on.
            gameObject.SetActive(true);
        }
    }
}
