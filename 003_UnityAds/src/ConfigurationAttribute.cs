using System;
using UnityEngine;

namespace Unity.Ads
{
  /// <summary>
  /// Development-time configuration settings.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
  public class ConfigurationAttribute : Attribute
  {
    /// <summary>
    /// Pause the game when an interstitial is shown.
    /// </summary>
    internal bool pauseOnShowInterstitial;

    /// <summary>
    /// In-editor device display emulation class.
    /// </summary>
    internal EmulatedDisplayClass editorDisplayClass;

    /// <summary>
    /// In-editor device display emulation,
    /// use retina resolution (or not).
    /// </summary>
    internal bool editorRetinaDisplay;

    /// <summary>
    /// Verbose logging.
    /// </summary>
    internal bool enableDebugLogs;

    /// <summary>
    /// Cache directory name.
    /// </summary>
    internal string cacheDirectoryName;

    /// <summary>
    /// Network request time-out, in milliseconds,
    /// for cache downloads and impression events.
    /// </summary>
    internal int requestTimeoutMs;

    /// <summary>
    /// Override <i>start</i> service URL.
    /// </summary>
    internal string startUrl;

    /// <summary>
    /// Override <i>ads</i> service URL.
    /// </summary>
    internal string adsUrl;

    /// <summary>
    /// AdsManager game object.
    /// </summary>
    internal GameObject gameObject;

    /// <summary>
    /// App identification.
    /// </summary>
    internal AppIdentificationAttribute app;

    /// <summary>
    /// Name of the Unity MonoBehaviour that defined this attribute.
    /// </summary>
    internal string sourceClassName;

    /// <summary>
    /// Creates a configuration attribute.
    /// </summary>
    /// <param name="pauseOnShowInterstitial">Pause the game when an interstitial is shown.</param>
    /// <param name="editorDisplayClass">In-editor device display emulation class.</param>
    /// <param name="editorRetinaDisplay">In-editor device display emulation, use retina resolution (or not).</param>
    /// <param name="enableDebugLogs">Verbose logging.</param>
    /// <param name="cacheDirectoryName">Cache directory name.</param>
    /// <param name="requestTimeoutMs">Network request time-out, in milliseconds, for cache downloads and impression events.</param>
    /// <param name="startUrl">Override start service URL.</param>
    /// <param name="adsUrl">Override ads service URL.</param>
    public ConfigurationAttribute(
      bool pauseOnShowInterstitial = true,
      EmulatedDisplayClass editorDisplayClass = EmulatedDisplayClass.Phone,
      bool editorRetinaDisplay = false,
      bool enableDebugLogs = false,
      string cacheDirectoryName = CloudConstants.kAdsCacheDirectoryName,
      int requestTimeoutMs = CloudConstants.kAdsRequestTimeoutMs,
      string startUrl = null,
      string adsUrl = null)
    {
      this.pauseOnShowInterstitial = pauseOnShowInterstitial;
      this.editorDisplayClass = editorDisplayClass;
      this.editorRetinaDisplay = editorRetinaDisplay;
      this.enableDebugLogs = enableDebugLogs;
      this.cacheDirectoryName = cacheDirectoryName;
      this.requestTimeoutMs = requestTimeoutMs;
      // A null override falls back to the built-in URL, and either way the stored URL ends in
      // exactly one trailing slash so paths can be appended directly.
      this.startUrl = EnsureEndsWithSlash(startUrl ?? CloudConstants.kStartUrl);
      this.adsUrl = EnsureEndsWithSlash(adsUrl ?? CloudConstants.kAdsUrl);

      // Every construction creates a new "UnityAds" game object, even if this attribute is never
      // used; the manager component is later added to this object.
      gameObject = new GameObject("UnityAds");
    }

    #region Internal methods

    /// <summary>
    /// Throws on the first problem found. The app attribute must be attached before calling, so a
    /// missing AppIdentification surfaces here rather than as a null reference later.
    /// </summary>
    internal void Validate()
    {
      if (app == null)
        throw new UnityException("No MonoBehaviour classes have an AppIdentification attribute");
      if (string.IsNullOrEmpty(app.id))
        throw new ArgumentException("Invalid appId");
      if (string.IsNullOrEmpty(app.signature))
        throw new ArgumentException("Invalid appSignature");
      if (string.IsNullOrEmpty(startUrl))
        throw new ArgumentException("Invalid startUrl");
      if (string.IsNullOrEmpty(adsUrl))
        throw new ArgumentException("Invalid adsUrl");
      if (string.IsNullOrEmpty(cacheDirectoryName))
        throw new ArgumentException("Invalid cacheDirectoryName");
      // Zero or negative time-outs are rejected; any positive value is accepted.
      if (requestTimeoutMs <= 0)
        throw new ArgumentException("Invalid requestTimeoutMs");
    }

    /// <summary>
    /// Assumes app is set, so call only after Validate has passed.
    /// </summary>
    internal string ToLogString()
    {
      return string.Format("[{0}] appId: {1}, pauseOnShowInterstitial: {2}, startUrl: {3}, adsUrl: {4}, cacheDirectoryName: {5}, requestTimeoutMs: {6}, enableDebugLogs: {7}",
        sourceClassName, app.id,
        pauseOnShowInterstitial,
        startUrl, adsUrl, cacheDirectoryName, requestTimeoutMs, enableDebugLogs
      );
    }

    #endregion


    #region Private methods

    /// <summary>
    /// Returns null unchanged so Validate, not this helper, reports the missing URL. Example:
    /// "host/api" becomes "host/api/", while "host/api/" is left as is.
    /// </summary>
    private static string EnsureEndsWithSlash(string str)
    {
      if (str == null)
        return null;
      if (!str.EndsWith("/"))
        str += "/";
      return str;
    }

    #endregion
  }
}
