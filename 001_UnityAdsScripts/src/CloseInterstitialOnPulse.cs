/*
 * On a pulse, asks the current ScriptEventReceiver to close the interstitial.
 */
namespace Unity.Ads.Scripts
{
    public class CloseInterstitialOnPulse : CanReceivePulse
    {
        protected override void ActOnPulse()
        {
            ScriptEventReceiver.Get().CloseInterstitial();
        }
    }
}
