/*
 * The two events pulse components raise through ScriptEventReceiver: open target URL, close
 * interstitial.
 */
namespace Unity.Ads.Scripts
{
    public interface IScriptEventReceiver
    {
        void OpenTargetURL();
        void CloseInterstitial();
    }
}
