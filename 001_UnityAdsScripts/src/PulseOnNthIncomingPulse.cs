/*
 * Counts incoming pulses and pulses its targets only when the count equals countUntil. Later
 * pulses never fire again, and a countUntil below one never fires.
 */
namespace Unity.Ads.Scripts
{
    public class PulseOnNthIncomingPulse : CanReceivePulse
    {
        public int countUntil;
        public PulseTargets pulseTargets;
 
        private int currentCount = 0;
 
        protected override void ActOnPulse()
        {
            currentCount++;
            if (currentCount == countUntil)
            {
                pulseTargets.Pulse();
            }
        }
    }
}
