/*
 * Parses one ad's JSON into its identifiers, its kind and the creatives for the device's display
 * class, then manages those creatives' files. DownloadCreatives fetches each creative into its own
 * cache child. LoadCreativesFrom reads them back using the same child keys, so downloads must
 * complete before loading. GetCreative then chooses the creative matching the current orientation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Unity.Ads
{
    internal sealed class InterstitialData : IDisposable
    {
        public const int kDefaultNumCreatives = 2;

        public string interstitialId { get; private set; }
        public string targetUrl { get; private set; }
        public List<CreativeData> creatives { get; private set; }
        public InterstitialKind kind { get; private set; }

        private bool m_Disposed = false;

        /// <summary>
        /// The id, target URL and creatives are required, checked in that order. Any kind other
        /// than "scene", or none at all, means Static. Creatives for other display classes are
        /// skipped before parsing, so the list can end up empty even when the JSON had entries.
        /// Fewer than two, e.g. only a portrait one, logs a warning instead of throwing.
        /// </summary>
        public InterstitialData(JSON json)
        {
            if (!json.ContainsKey("interstitial_id") || json["interstitial_id"] == null)
            {
                throw new ArgumentException("Missing interstitial ID field");
            }
            interstitialId = (string)json["interstitial_id"];

            if (!json.ContainsKey("target_url") || json["target_url"] == null)
            {
                throw new ArgumentException("Missing interstitial target URL field");
            }
            targetUrl = (string)json["target_url"];

            if (!json.ContainsKey("creatives") || json["creatives"] == null)
            {
                throw new ArgumentException("Missing interstitial creatives collection");
            }
            var creativesJsons = json.ToArray<JSON>("creatives");
            if (creativesJsons.Length < 1)
            {
                throw new ArgumentException("Invalid interstitial creatives collection");
            }

            var kindValue = "static";
            if (json.ContainsKey("kind"))
            {
                kindValue = (string) json["kind"];
            }
            kind = kindValue == "scene" ? InterstitialKind.Scene : InterstitialKind.Static;

            creatives = new List<CreativeData>();
            foreach (var creativeJson in creativesJsons) {
                var displayClass = (string)creativeJson["display_class"];
                if (displayClass != DisplayUtil.displayClass)
                {
                    continue;
                }
                CreativeData creative;
                if (kind != InterstitialKind.Scene)
                {
                    creative = new CreativeDataStatic(creativeJson);
                }
                else
                {
                    creative = new CreativeDataScene(creativeJson);
                }
                creatives.Add(creative);
            }
            if (creatives.Count < kDefaultNumCreatives)
            {
                Log.Warning("Missing creative orientations for display class: " + DisplayUtil.displayClass);
            }
        }

        /// <summary>
        /// Returns the first creative whose orientation matches, or null when none does; throws
        /// once disposed.
        /// </summary>
        public CreativeData GetCreative(ScreenOrientation screenOrientation, DeviceOrientation deviceOrientation)
        {
            CheckDisposed();
            var desiredOrientation = CreativeData.GetOrientation(screenOrientation, deviceOrientation);
            return creatives.FirstOrDefault(c => c.orientation == desiredOrientation);
        }

        /// <summary>
        /// Downloads one creative at a time into the shared response, clearing it before each. It
        /// stops at the first error, leaving it in response.error, so later creatives are not
        /// fetched.
        /// </summary>
        public IEnumerator DownloadCreatives(MonoBehaviour manager, DiskCache.Child cache, REST.Response response)
        {
            foreach (var creative in creatives)
            {
                var creativeKey = GetCreativeKey(creative);
                var creativeCache = cache.CreateChild(creativeKey);
                Log.Debug("Downloading {0} creative", creativeKey);
                response.Clear();
                yield return manager.StartCoroutine(creative.DownloadTo(manager, creativeCache, response));
                if (response.error != null)
                {
                    yield break;
                }
            }
        }

        public void LoadCreativesFrom(DiskCache.Child cache)
        {
            foreach (var creative in creatives)
            {
                var creativeKey = GetCreativeKey(creative);
                var creativeCache = cache.GetChild(creativeKey);
                Log.Debug("Loading {0} creative", creativeKey);
                creative.LoadFrom(creativeCache);
            }
        }

        /// <summary>
        /// Joins the display class and orientation name, e.g. class "A" with Portrait gives
        /// "APortrait"; two creatives with the same class and orientation share one cache child.
        /// </summary>
        private static string GetCreativeKey(CreativeData creative)
        {
            return creative.displayClass + creative.orientation;
        }

        /// <summary>
        /// A second call returns at once; otherwise each creative is disposed and the list is
        /// dropped.
        /// </summary>
        public void Dispose()
        {
            if (m_Disposed)
            {
                return;
            }

            interstitialId = null;
            targetUrl = null;
            m_Disposed = true;

            if (creatives == null)
            {
                return;
            }

            foreach (var creative in creatives)
            {
                creative.Dispose();
            }
            creatives.Clear();
            creatives = null;
        }

        private void CheckDisposed()
        {
            if (m_Disposed)
            {
                throw new ObjectDisposedException("InterstitialData already disposed");
            }
        }
    }
}
