/*
 * Interstitial events: displayed, closed or clicked, with fixed numeric values.
 */
namespace Unity.Ads
{
    internal enum InterstitialEventType
    {
        Displayed = 0,
        Closed = 1,
        Clicked = 2,
    }
}
