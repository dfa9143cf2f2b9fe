/*
 * Runs the ad lifecycle as a persistent Unity component: Initialize wires an ApiClient, a
 * DiskCache and an InterstitialController, and the public methods then start coroutines that fetch
 * configuration, download an interstitial into a cache directory, and display it. Caching reserves
 * a keyed child directory, writes the interstitial JSON and its creatives, and marks it ready.
 * Showing reads that back, hands it to the controller, deletes the directory and waits for the
 * hide callback. Results arrive mainly through the callback properties, and synchronous failures
 * in the public methods are caught and routed to the matching error callback.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Unity.Ads
{
  [AddComponentMenu("")]
  internal sealed class AdsManager: MonoBehaviour, IInterstitial
  {
    /// <summary>
    /// Keeps onStartSessionSuccess to at most one call per manager, even though a session can be
    /// started again from caching or showing.
    /// </summary>
    private bool m_StartSuccessSent;
    private ApiClient m_Client;
    private DiskCache m_Cache;
    private InterstitialController m_Controller;
    /// <summary>
    /// Time.timeScale captured by PauseGame so that ResumeGame restores the game's own value rather
    /// than 1.
    /// </summary>
    private float m_SavedTimeScale;
    private bool m_PauseOnShow;

    public EventCallback onStartSessionSuccess { get; set; }
    public ErrorCallback onStartSessionError { get; set; }

    public DataCallback<string> onCacheInterstitialSuccess { get; set; }
    public ErrorCallback onCacheInterstitialError { get; set; }

    public DataCallback<string> onShowInterstitialSuccess { get; set; }
    public ErrorCallback onShowInterstitialError { get; set; }

    public DataCallback<string> onHideInterstitialSuccess { get; set; }
    public ErrorCallback onHideInterstitialError { get; set; }

    private ErrorCallback m_OnError;

    /// <summary>
    /// Setting this overwrites all four error callbacks; setting one of them afterwards replaces
    /// only that one.
    /// </summary>
    public ErrorCallback onError
    {
      get { return m_OnError; }
      set
      {
        m_OnError = value;
        onStartSessionError = m_OnError;
        onCacheInterstitialError = m_OnError;
        onShowInterstitialError = m_OnError;
        onHideInterstitialError = m_OnError;
      }
    }

    /// <summary>
    /// Lowering this does not evict anything; new reservations are refused until enough children
    /// are deleted.
    /// </summary>
    public int maxCachedInterstitials
    {
      get { return m_Cache.capacity; }
      set { m_Cache.capacity = value; }
    }

    /// <summary>
    /// A reserved child counts as soon as it is created, so this is false while a download is still
    /// in progress.
    /// </summary>
    public bool empty { get { return m_Cache.empty; } }

    /// <summary>
    /// Set true before waiting on the controller and cleared only by its hide callback.
    /// </summary>
    public bool showing { get; private set; }

    /// <summary>
    /// Only Android, iOS and the Windows and macOS editors qualify; every other platform returns
    /// false.
    /// </summary>
    public static bool supportedPlatform
    {
      get
      {
        switch (Application.platform)
        {
          case RuntimePlatform.Android:
          case RuntimePlatform.IPhonePlayer:
          case RuntimePlatform.WindowsEditor:
          case RuntimePlatform.OSXEditor:
            return true;

          default:
            return false;
        }
      }
    }

    #region Internal methods

    public void Initialize(ApiClient client, ConfigurationAttribute config)
    {
      Log.level = (config.enableDebugLogs ? Log.Level.Debug : Log.Level.Info);
      m_Client = client;
      // Passing deleteDirectory wipes caches left by earlier runs, so each launch starts with no
      // children.
      m_Cache = new DiskCache(config.cacheDirectoryName, deleteDirectory: true);
      m_Controller = new InterstitialController(config);
      m_PauseOnShow = config.pauseOnShowInterstitial;

      // No-op defaults let the coroutines invoke the callbacks without null checks.
      onStartSessionSuccess = delegate { };
      onCacheInterstitialSuccess =
        onShowInterstitialSuccess =
          onHideInterstitialSuccess = delegate { };
      // Goes through the onError setter, so all four error callbacks log by default.
      onError = Debug.LogError;

      DontDestroyOnLoad(this);
      // The response of this start call is not inspected here.
      StartCoroutine(m_Client.SendStart(new REST.Response()));
    }

    public void StartSession()
    {
      try
      {
        StartCoroutine(BeginStartSession(new REST.Response()));
      }
      catch (Exception exception)
      {
        onStartSessionError(exception);
      }
    }

    public void CacheInterstitial(string id)
    {
      try
      {
        // Throws, and reports through the error callback, if the id is already cached or the cache
        // is full.
        var cache = ReserveDiskCache(id);
        StartCoroutine(BeginCacheInterstitial(cache));
      }
      catch (Exception exception)
      {
        onCacheInterstitialError(exception);
      }
    }

    /// <summary>
    /// Returns the generated id, or null if reservation failed.
    /// </summary>
    public string CacheInterstitial()
    {
      try
      {
        var id = GenerateInterstitialId();
        var cache = ReserveDiskCache(id);
        StartCoroutine(BeginCacheInterstitial(cache));
        return id;
      }
      catch (Exception exception)
      {
        onCacheInterstitialError(exception);
        return null;
      }
    }

    public void ShowInterstitial(string id)
    {
      try
      {
        var cache = RetrieveDiskCache(id);
        StartCoroutine(BeginShowInterstitial(cache));
      }
      catch (Exception exception)
      {
        onShowInterstitialError(exception);
      }
    }

    /// <summary>
    /// The wildcard limits reuse to generated ids, so interstitials cached under a caller's own id
    /// are never picked here.
    /// </summary>
    public void ShowInterstitial()
    {
      try
      {
        // See if there's an available ready interstitial
        // and use that one instead of loading a new one.
        var cache = m_Cache.FindReadyChild(kGeneratedIdPrefix + "*");
        if (cache == null)
        {
          // None available so create one and
          // wait for it to be cached.
          var id = GenerateInterstitialId();
          cache = ReserveDiskCache(id);
        }

        StartCoroutine(BeginShowInterstitial(cache));
      }
      catch (Exception exception)
      {
        onShowInterstitialError(exception);
      }
    }

    #endregion


    #region Private methods

    /// <summary>
    /// Marks ids made by GenerateInterstitialId so that the parameterless ShowInterstitial can find
    /// them by pattern.
    /// </summary>
    private const string kGeneratedIdPrefix = "AUTO__";

    private static string GenerateInterstitialId()
    {
      // A Guid string contains no whitespace, so GetCacheKey leaves this id unchanged as the key.
      return kGeneratedIdPrefix + Guid.NewGuid();
    }

    private IEnumerator BeginStartSession(REST.Response response)
    {
      // Fills the caller's response, which lets the cache and show coroutines inspect the error
      // afterwards.
      yield return StartCoroutine(m_Client.GetConfiguration(response));
      if (response.error != null)
        onStartSessionError(response.error);
      else
      {
        if (!m_StartSuccessSent)
        {
          m_StartSuccessSent = true;
          onStartSessionSuccess();
        }
      }
    }

    /// <summary>
    /// Unlike ReserveDiskCache, this never creates a directory; the child must already exist.
    /// </summary>
    private DiskCache.Child RetrieveDiskCache(string id)
    {
      var key = GetCacheKey(id);

      var cache = m_Cache.GetChild(key);
      if (cache == null)
      {
        throw new InvalidOperationException("Interstitial not cached: " + id);
      }

      return cache;
    }

    private DiskCache.Child ReserveDiskCache(string id)
    {
      var key = GetCacheKey(id);

      if (m_Cache.ChildExists(key))
      {
        throw new InvalidOperationException("Interstitial already cached: " + id);
      }

      // A null result means the capacity is reached; the duplicate check above covers the other
      // failure.
      var cache = m_Cache.CreateChild(key);
      if (cache == null)
      {
        throw new InvalidOperationException("Reached maximum number of cached interstitials");
      }

      return cache;
    }

    private IEnumerator BeginCacheInterstitial(DiskCache.Child cache)
    {
      // This check sits outside the try, so an already-ready cache is reported but not deleted.
      if (cache.ready)
      {
        onCacheInterstitialError(new InvalidOperationException("Cache is marked as ready: " + cache));
        yield break;
      }

      try
      {
        var response = new REST.Response();
        if (!m_Client.configured)
        {
          yield return StartCoroutine(BeginStartSession(response));
          if (response.error != null)
          {
            onCacheInterstitialError(new InvalidOperationException("Failed to start a session"));
            yield break;
          }
          // One response object is reused for every request, so it is cleared between them.
          response.Clear();
        }

        Log.Debug("Caching interstitial to " + cache);
        yield return StartCoroutine(m_Client.GetInterstitial(response));
        if (response.error != null)
        {
          // Deleting here and again in finally is harmless, because DeleteChild returns early once
          // the directory is gone.
          m_Cache.DeleteChild(cache);
          onCacheInterstitialError(response.error);
          yield break;
        }

        Log.Debug(response.ToString());

        // Write the JSON blob to the cache.
        cache.PutData("interstitial", response.bytes, response.contentLength);

        // Create the interstitial struct and
        // tell it to load.
        var interstitial = new InterstitialData(response.json);
        // Cleared after the JSON is parsed, so the creative downloads reuse the object without
        // keeping the old body.
        response.Clear();

        yield return StartCoroutine(interstitial.DownloadCreatives(this, cache, response));

        // Disposed before the error check so that both paths release the interstitial.
        interstitial.Dispose();
        if (response.error != null)
        {
          onCacheInterstitialError(response.error);
          yield break;
        }

        cache.MarkAsReady();
        // Reports the cache key, which is the id after GetCacheKey has been applied.
        onCacheInterstitialSuccess(cache.key);
      }
      finally
      {
        // Any exit before MarkAsReady removes the reserved directory and frees its slot in the
        // capacity count.
        if (!cache.ready)
          m_Cache.DeleteChild(cache);
      }
    }

    private IEnumerator BeginShowInterstitial(DiskCache.Child cache)
    {
      // Ensure we have a start response.
      if (!m_Client.configured)
      {
        var response = new REST.Response();
        yield return StartCoroutine(BeginStartSession(response));
        if (response.error != null)
        {
          onShowInterstitialError(new InvalidOperationException("Failed to start a session"));
          yield break;
        }
      }

      // Checked after the session wait, so two shows started close together still cannot overlap.
      if (showing)
        // Already displaying.
        onShowInterstitialError(new InvalidOperationException("Already showing an interstitial"));
      else
      {
        if (!cache.ready)
        {
          // Shows on a not-yet-ready child by caching it first and then re-checking readiness.
          yield return StartCoroutine(BeginCacheInterstitial(cache));
          if (!cache.ready)
          {
            onShowInterstitialError(new InvalidOperationException("Failed to cache an interstitial to show"));
            yield break;
          }
        }

        var data = GetInterstitialData(cache);
        // GetInterstitialData has already reported the error and deleted the cache.
        if (data == null)
          yield break;

        try
        {
          m_Controller.ShowInterstitial(data);
        }
        catch (UnavailableCreativeException exception)
        {
          // An unusable creative discards the whole cached interstitial, so the same id cannot be
          // shown again.
          m_Cache.DeleteChild(cache);
          data.Dispose();
          onShowInterstitialError(exception);
          yield break;
        }

        var cacheKey = cache.key;
        var interstitialId = data.interstitialId;
        var targetUrl = data.targetUrl;
        if (Application.isEditor)
          targetUrl = targetUrl.Replace("market://", "https://play.google.com/store/apps/");

        // Creative is loaded and checks out
        // so free resources and delete cache.
        m_Cache.DeleteChild(cache);
        // After this the cache slot is free and the shown interstitial can no longer be retrieved
        // by its key.
        data.Dispose();

        onShowInterstitialSuccess(cacheKey);

        if (m_PauseOnShow)
          PauseGame();

        // Default is displayed,
        // will be clicked if clicked.
        var hideEventType = InterstitialEventType.Displayed;

        showing = true;
        // The controller calls this on hide, which records whether it was closed or clicked and
        // ends the wait loop below.
        m_Controller.onHideInterstitial = delegate(InterstitialEventType eventType)
        {
          hideEventType = eventType;
          showing = false;
        };

        var response = new REST.Response();
        // hideEventType is read when the call is made, so this first impression always reports
        // Displayed.
        yield return StartCoroutine(m_Client.PutImpression(interstitialId, hideEventType, response));
        if (response.error != null)
          Log.Warning("Unable to notify service about displaying {0}: {1}", interstitialId, response.error.Message);

        // Wait for the interstitial to hide.
        while (showing)
          yield return null;

        if (m_PauseOnShow)
          ResumeGame();

        // Notify service about interaction with ad.
        if (hideEventType == InterstitialEventType.Clicked)
        {
          // A click sends a second impression carrying Clicked before the target URL is opened.
          response.Clear();
          yield return StartCoroutine(m_Client.PutImpression(interstitialId, hideEventType, response));
          if (response.error != null)
            Log.Warning("Unable to notify service about hiding {0}: {1}", interstitialId, response.error.Message);

          Application.OpenURL(targetUrl);
        }

        onHideInterstitialSuccess(cacheKey);
      }
    }

    /// <summary>
    /// Rebuilds the data from the stored JSON file; on a parse failure it deletes the cache and
    /// returns null.
    /// </summary>
    private InterstitialData GetInterstitialData(DiskCache.Child cache)
    {
      Log.Debug("Getting interstitial from " + cache);

      JSON json;
      Exception exception;
      if (!Serializer.TryDeserializeToJson(
        cache.GetData("interstitial"),
        out json,
        out exception))
      {
        m_Cache.DeleteChild(cache);
        onShowInterstitialError(exception);
        return null;
      }

      var data = new InterstitialData(json);
      data.LoadCreativesFrom(cache);

      return data;
    }

    /// <summary>
    /// Coroutines that yield null keep running when timeScale is 0, so the wait for hide still
    /// advances.
    /// </summary>
    private void PauseGame()
    {
      m_SavedTimeScale = Time.timeScale;
      Time.timeScale = 0.0f;
    }

    private void ResumeGame()
    {
      Time.timeScale = m_SavedTimeScale;
    }

    /// <summary>
    /// Trims the id and collapses whitespace runs into underscores, for example "  my ad  1 "
    /// becomes "my_ad_1".
    /// </summary>
    private string GetCacheKey(string id)
    {
      return Regex.Replace(id.Trim(), @"\s+", "_");
    }

    #endregion
  }
}
