namespace Unity.Ads
{
    /// <summary>
    /// Stands in for the manager when no app is identified or the platform is unsupported: every
    /// call does nothing and no callback is ever invoked.
    /// </summary>
    internal sealed class NoopAdsManager : IInterstitial
    {
        public EventCallback onStartSessionSuccess { get; set; }
        public ErrorCallback onStartSessionError { get; set; }
        public DataCallback<string> onCacheInterstitialSuccess { get; set; }
        public ErrorCallback onCacheInterstitialError { get; set; }
        public DataCallback<string> onShowInterstitialSuccess { get; set; }
        public ErrorCallback onShowInterstitialError { get; set; }
        public DataCallback<string> onHideInterstitialSuccess { get; set; }
        public ErrorCallback onHideInterstitialError { get; set; }
        public ErrorCallback onError { get; set; }
        public int maxCachedInterstitials { get; set; }
        public bool empty { get { return true; } }
        public bool showing { get { return false; } }

        public void StartSession()
        {
        }

        public void CacheInterstitial(string id)
        {
        }

        public string CacheInterstitial()
        {
            return null;
        }

        public void ShowInterstitial(string id)
        {
        }

        public void ShowInterstitial()
        {
        }
    }
}
