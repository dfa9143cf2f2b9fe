namespace Unity.Ads
{
    /// <summary>
    /// Caches and shows interstitials by id or in queue order, and reports each step through paired
    /// success and error callbacks.
    /// </summary>
    internal interface IInterstitial
    {
        EventCallback onStartSessionSuccess { set; get; }
        ErrorCallback onStartSessionError { set; get; }
        DataCallback<string> onCacheInterstitialSuccess { set; get; }
        ErrorCallback onCacheInterstitialError { set; get; }
        DataCallback<string> onShowInterstitialSuccess { set; get; }
        ErrorCallback onShowInterstitialError { set; get; }
        DataCallback<string> onHideInterstitialSuccess { set; get; }
        ErrorCallback onHideInterstitialError { set; get; }
        ErrorCallback onError { set; get; }
        int maxCachedInterstitials { get; set; }
        bool empty { get; }
        bool showing { get; }
        void StartSession(); // This method will allow you to start fetching interstitials
        void CacheInterstitial(string id); // This method will fetch a new interstitial by its id
        string CacheInterstitial(); // This method will fetch the next new interstitial in our queue
        void ShowInterstitial(string id); // This method will allow you to show an interstitial by its id
        void ShowInterstitial(); // This method will allow you to show the next interstitial in our queue
    }
}
