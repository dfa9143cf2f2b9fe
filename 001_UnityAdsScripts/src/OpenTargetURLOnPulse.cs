/*
 * On a pulse, asks the current ScriptEventReceiver to open the target URL.
 */
namespace Unity.Ads.Scripts
{
    public class OpenTargetURLOnPulse : CanReceivePulse
    {
        protected override void ActOnPulse()
        {
            ScriptEventReceiver.Get().OpenTargetURL();
        }
    }
}
