using System;
using System.Reflection;
using UnityEngine;

namespace Unity.Ads
{
  public class Interstitial
  {
    private static IInterstitial m_Manager;

    public static EventCallback onStartSessionSuccess
    {
      get { return manager.onStartSessionSuccess; }
      set { manager.onStartSessionSuccess = value; }
    }

    public static ErrorCallback onStartSessionError
    {
      get { return manager.onStartSessionError; }
      set { manager.onStartSessionError = value; }
    }

    public static DataCallback<string> onCacheInterstitialSuccess
    {
      get { return manager.onCacheInterstitialSuccess; }
      set { manager.onCacheInterstitialSuccess = value; }
    }

    public static ErrorCallback onCacheInterstitialError
    {
      get { return manager.onCacheInterstitialError; }
      set { manager.onCacheInterstitialError = value; }
    }

    public static DataCallback<string> onShowInterstitialSuccess
    {
      get { return manager.onShowInterstitialSuccess; }
      set { manager.onShowInterstitialSuccess = value; }
    }

    public static ErrorCallback onShowInterstitialError
    {
      get { return manager.onShowInterstitialError; }
      set { manager.onShowInterstitialError = value; }
    }

    public static DataCallback<string> onHideInterstitialSuccess
    {
      get { return manager.onHideInterstitialSuccess; }
      set { manager.onHideInterstitialSuccess = value; }
    }

    public static ErrorCallback onHideInterstitialError
    {
      get { return manager.onHideInterstitialError; }
      set { manager.onHideInterstitialError = value; }
    }

    /// <summary>
    /// Assigns errors to onStartSessionError,
    /// onCacheInterstitialError,
    /// onShowInterstitialError, and
    /// onHideInterstitialError.
    /// </summary>
    public static ErrorCallback onError
    {
      get { return manager.onError; }
      set { manager.onError = value; }
    }

    /// <summary>
    /// Maximum number of cached interstitials.
    /// </summary>
    public static int maxCachedInterstitials
    {
      get { return manager.maxCachedInterstitials; }
      set { manager.maxCachedInterstitials = value; }
    }

    /// <summary>
    /// Returns whether there is an interstitial
    /// available for display.
    /// </summary>
    /// <value>Returns <c>false</c> if an interstitial
    /// is presently showing.</value>
    public static bool readyToShow
    {
      // Both conditions are needed: the cache can hold ready ads while one is already on screen.
      get { return !manager.empty && !showing; }
    }

    /// <summary>
    /// Returns <c>true</c> when an interstitial
    /// is being displayed, <c>false</c> otherwise.
    /// </summary>
    public static bool showing
    {
      get { return manager.showing; }
    }

    public static bool supportedUnityVersion
    {
      get
      {
        // Running exactly the minimum version counts as supported.
        return CloudConstants.kMinimumUnityVersion <= CloudConstants.kUnityVersion;
      }
    }

    public static void StartSession()
    {
      manager.StartSession();
    }

    /// <summary>
    /// Loads an interstitial of the given identifier.
    ///
    /// When an interstitial of the given identifier
    /// already exists an error is reported.
    /// </summary>
    public static void Cache(string id)
    {
      manager.CacheInterstitial(id);
    }

    /// <summary>
    /// Generates an interstitial identifier
    /// and loads it.
    /// </summary>
    public static string Cache()
    {
      return manager.CacheInterstitial();
    }

    /// <summary>
    /// Shows an interstitial of the given identifier.
    /// </summary>
    public static void Show(string id)
    {
      manager.ShowInterstitial(id);
    }

    /// <summary>
    /// Shows an interstitial.
    ///
    /// The cache is searched for an interstitial
    /// that has been marked as ready - if none exist
    /// then one is generated and a call to show
    /// is deferred until it is ready.
    /// </summary>
    public static void Show()
    {
      manager.ShowInterstitial();
    }


    #region Internal methods

    private static IInterstitial manager
    {
      get
      {
        // Created once on first access of any member. If creation fails, a no-op manager is kept
        // for the rest of the run and creation is never retried.
        if (m_Manager == null)
        {
          if (!TryCreateManager(out m_Manager))
            m_Manager = new NoopAdsManager();
        }
        return m_Manager;
      }
    }

    private static bool TryCreateManager(out IInterstitial manager)
    {
      manager = null;

      AppIdentificationAttribute appAttribute = null;
      ConfigurationAttribute configAttribute = null;

      // Scans every loaded MonoBehaviour, including inactive ones, and keeps the first match of
      // each attribute type. If several classes carry an attribute, which one wins depends on the
      // enumeration order.
      foreach (var candidate in Resources.FindObjectsOfTypeAll(typeof(MonoBehaviour)))
      {
        if (appAttribute == null)
        {
          appAttribute = (AppIdentificationAttribute)
            Attribute.GetCustomAttribute(candidate.GetType(), typeof(AppIdentificationAttribute));
          if (appAttribute != null)
            appAttribute.sourceClassName = candidate.ToString();
        }

        if (configAttribute == null)
        {
          configAttribute = (ConfigurationAttribute)
            Attribute.GetCustomAttribute(candidate.GetType(), typeof(ConfigurationAttribute));
          if (configAttribute != null)
            configAttribute.sourceClassName = candidate.ToString();
        }

        // Stop as soon as both attributes are found; the remaining objects are not inspected.
        if (appAttribute != null && configAttribute != null)
          break;
      }

      // The app attribute is mandatory, while the configuration attribute is optional and is
      // defaulted below.
      if (appAttribute == null)
      {
        Log.Warning("Unity.Ads is unable to locate the Unity.AppIdentification attribute");
        return false;
      }

      if (!AdsManager.supportedPlatform)
      {
        Log.Error("Unsupported platform: " + Application.platform);
        return false;
      }

      if (!supportedUnityVersion)
      {
        Log.Error(
          "Unsupported Unity Engine version: {0}; minimum supported Unity version: {1}",
          CloudConstants.kUnityVersion,
          CloudConstants.kMinimumUnityVersion
        );
        return false;
      }

      if (configAttribute == null)
      {
        // Default configuration, credited to the class that carries the app attribute so log lines
        // still name a source.
        configAttribute = new ConfigurationAttribute()
        {
          sourceClassName = appAttribute.sourceClassName
        };
      }

      configAttribute.app = appAttribute;
      // Validate may throw here, and the exception propagates out of the manager getter to the
      // caller instead of falling back to the no-op manager.
      configAttribute.Validate();

      Log.Info("Unity.Ads v{0}", CloudConstants.kInformationalVersion);
      Log.Info(configAttribute.ToLogString());

      configAttribute.Validate();

      if (Application.isEditor)
      {
        DisplayUtil.EmulateDisplayClass(configAttribute.editorDisplayClass);
        DisplayUtil.EmulateRetinaDisplay(configAttribute.editorRetinaDisplay);
        CreativeData.EmulateOrientation();
      }

      {
        // The component lives on the game object built by the attribute constructor.
        var am = configAttribute.gameObject.AddComponent<AdsManager>();
        {
          var client = new ApiClient(am, configAttribute);
          am.Initialize(client, configAttribute);
          manager = am;
          return true;
        }
      }
    }

    #endregion
  }
}
