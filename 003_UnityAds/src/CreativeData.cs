/*
 * Models an ad's per-orientation creatives and how their files move between the network and a disk
 * cache. Each creative is parsed from JSON and fetches its files into a cache child in DownloadTo.
 * It reads them back later with LoadFrom, so the download must have succeeded for the same cache
 * first. Static creatives carry three images and scene creatives carry one asset bundle. A static
 * orientation override set by EmulateOrientation wins over screen and device readings for every
 * caller of GetOrientation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Ads
{
    /// <summary>
    /// Base for both creative kinds. Subclasses must call FromJson so displayClass and orientation
    /// get set. They must also set m_Disposed in Dispose for CheckDisposed to take effect.
    /// </summary>
    internal abstract class CreativeData : IDisposable
    {
        protected bool m_Disposed;

        public string displayClass { get; set; }
        public CreativeOrientation orientation { get; private set; }

        /// <summary>
        /// Static, so one emulated orientation applies to all creatives; while it is set,
        /// GetOrientation ignores its arguments.
        /// </summary>
        protected static CreativeOrientation? m_Orientation = null;

        public abstract void Dispose();
        public abstract IEnumerator DownloadTo(MonoBehaviour manager, DiskCache.Child cache, REST.Response response);
        public abstract void LoadFrom(DiskCache.Child cache);

        /// <summary>
        /// Null when the screen orientation is Unknown or AutoRotation; otherwise the result of
        /// GetOrientation for the current screen and device.
        /// </summary>
        public static CreativeOrientation? supportedOrientation
        {
            get
            {
                if (Screen.orientation == ScreenOrientation.Unknown || Screen.orientation == ScreenOrientation.AutoRotation)
                {
                    return null;
                }
                return GetOrientation(Screen.orientation, Input.deviceOrientation);
            }
        }

        /// <summary>
        /// A landscape or portrait screen orientation decides the result; otherwise the device
        /// orientation does, and any other device reading falls back to Portrait. For example,
        /// AutoRotation with the device held LandscapeRight gives Landscape, while AutoRotation
        /// with the device FaceUp gives Portrait.
        /// </summary>
        public static CreativeOrientation GetOrientation(ScreenOrientation screenOrientation, DeviceOrientation deviceOrientation)
        {
            if (m_Orientation != null)
            {
                return m_Orientation.Value;
            }

            switch (screenOrientation)
            {
                case ScreenOrientation.LandscapeLeft:
                case ScreenOrientation.LandscapeRight:
                    return CreativeOrientation.Landscape;
                case ScreenOrientation.Portrait:
                case ScreenOrientation.PortraitUpsideDown:
                    return CreativeOrientation.Portrait;
                default:
                    switch (deviceOrientation)
                    {
                        case DeviceOrientation.LandscapeLeft:
                        case DeviceOrientation.LandscapeRight:
                            return CreativeOrientation.Landscape;
                        case DeviceOrientation.Portrait:
                        case DeviceOrientation.PortraitUpsideDown:
                            return CreativeOrientation.Portrait;
                        default:
                            return CreativeOrientation.Portrait;
                    }
            }
        }

        /// <summary>
        /// Pins an orientation from the aspect ratio. A 1920 by 1080 screen gives 1.78 and so
        /// Landscape, while a square screen gives exactly 1 and so Portrait. The float cast keeps
        /// 1080/1920 from truncating to 0.
        /// </summary>
        public static void EmulateOrientation()
        {
            var ratio = (float) Screen.width/Screen.height;
            m_Orientation = ratio > 1 ? CreativeOrientation.Landscape : CreativeOrientation.Portrait;
        }

        /// <summary>
        /// Reads and checks the two fields every creative shares, throwing ArgumentException when
        /// either is missing or null. Orientation matches case-insensitively, so "Landscape"
        /// passes, while any other text such as "square" throws.
        /// </summary>
        protected virtual void FromJson(JSON json)
        {
            CheckDisposed();
            if (!json.ContainsKey("display_class") || json["display_class"] == null)
            {
                throw new ArgumentException("Missing creative display class field");
            }
            displayClass = (string) json["display_class"];

            if (!json.ContainsKey("orientation") || json["orientation"] == null)
            {
                throw new ArgumentException("Missing creative orientation field");
            }
            string orientationValue = (string) json["orientation"];
            switch (orientationValue.ToLower())
            {
                case "portrait":
                    orientation = CreativeOrientation.Portrait;
                    break;
                case "landscape":
                    orientation = CreativeOrientation.Landscape;
                    break;
                default:
                    throw new ArgumentException("Invalid creative orientation field " + orientationValue);
            }
        }

        protected void CheckDisposed()
        {
            if (m_Disposed)
            {
                throw new ObjectDisposedException("CreativeDataStatic already disposed");
            }
        }
    }

    /// <summary>
    /// Creative whose content is one asset bundle fetched from a URL and cached under the key
    /// "bundle".
    /// </summary>
    internal sealed class CreativeDataScene : CreativeData
    {
        private string m_Url;
        private byte[] m_Data;

        public CreativeDataScene(JSON json)
        {
            FromJson(json);
        }

        /// <summary>
        /// Starts building the bundle from the bytes LoadFrom read. The caller waits on the
        /// returned request, so LoadFrom must run first.
        /// </summary>
        public AssetBundleCreateRequest MakeSceneFromAssetBundleAvailable()
        {
            return AssetBundle.CreateFromMemory(m_Data);
        }

        protected override void FromJson(JSON json)
        {
            base.FromJson(json);
            m_Url = (string)json["url"];
        }

        /// <summary>
        /// Nothing is released here and m_Disposed stays false, so CheckDisposed never throws for
        /// this kind.
        /// </summary>
        public override void Dispose()
        {
        }

        /// <summary>
        /// Performs one GET into the shared response. A transport error is kept as is. A reply with
        /// no error but a status other than 200, e.g. 404, becomes an InvalidOperationException.
        /// Only a clean 200 writes the bytes to the cache.
        /// </summary>
        public override IEnumerator DownloadTo(MonoBehaviour manager, DiskCache.Child cache, REST.Response response)
        {
            response.Clear();
            var request = REST.Get(m_Url, null);
            yield return request.Execute(manager, response);
            if (response.error == null && response.statusCode != 200)
            {
                response.error = new InvalidOperationException("Bundle download failed with status " + response.statusCode);
            }
            if (response.error == null)
            {
                cache.PutData("bundle", response.bytes, response.contentLength);
            }
        }

        public override void LoadFrom(DiskCache.Child cache)
        {
            m_Data = cache.GetData("bundle");
        }
    }

    internal sealed class CreativeDataStatic : CreativeData
    {
        private const int kDefaultNumImages = 3;
        private const float kDefaultCreativeScale = 2f;

        private IDictionary<string, ImageData> m_Images;

        public float    scale { get; private set; }
        public ImageData body { get; private set; }
        public ImageData frame { get; private set; }
        public ImageData close { get; private set; }

        /// <summary>
        /// FromJson runs first, so display class and orientation errors surface before scale or
        /// image errors. Scale defaults to 2, and a given value below float.Epsilon, such as 0 or
        /// any negative, throws.
        /// </summary>
        public CreativeDataStatic(JSON json)
        {
            FromJson(json);

            scale = kDefaultCreativeScale;
            if (json.ContainsKey("scale"))
            {
                scale = Convert.ToSingle(json["scale"]);
                if (scale < float.Epsilon)
                {
                    throw new ArgumentException("Scale must be positive");
                }
            }

            m_Images = new Dictionary<string, ImageData>(kDefaultNumImages);
            object data;

            if (!json.TryGetValue("base", out data) || data == null)
            {
                throw new ArgumentException("Missing creative base field");
            }
            // The JSON field is "base", but the image, its dictionary key and thus its cache key
            // are all "body".
            m_Images["body"] = body = new ImageData("body", (JSON)data);

            if (!json.TryGetValue("frame", out data) || data == null)
            {
                throw new ArgumentException("Missing creative frame field");
            }
            m_Images["frame"] = frame = new ImageData("frame", (JSON)data);

            if (!json.TryGetValue("close", out data) || data == null)
            {
                throw new ArgumentException("Missing creative close field");
            }
            m_Images["close"] = close = new ImageData("close", (JSON)data);
        }

        public override void Dispose()
        {
            if (m_Disposed)
            {
                return;
            }

            displayClass = null;
            body = null;
            frame = null;
            close = null;
            if (m_Images != null)
            {
                foreach (var image in m_Images.Values)
                {
                    image.Dispose();
                }
                m_Images.Clear();
                m_Images = null;
            }
            m_Disposed = true;
        }

        /// <summary>
        /// Every image request is started before any is awaited, so the downloads overlap. Only
        /// after all coroutines finish are results checked and cached. Failures are written to the
        /// caller's response, which is not cleared here.
        /// </summary>
        public override IEnumerator DownloadTo(MonoBehaviour manager, DiskCache.Child cache, REST.Response response)
        {
            var numImages = m_Images.Count;
            var subResponses = new Dictionary<string, REST.Response>(numImages);
            var coroutines = new Coroutine[numImages];
            var i = 0;
            foreach (var keyValue in m_Images)
            {
                var request = REST.Get(keyValue.Value.url, null);
                var subResponse = subResponses[keyValue.Key] = new REST.Response();
                coroutines[i] = request.Execute(manager, subResponse);
                ++i;
            }

            foreach (var coroutine in coroutines)
            {
                yield return coroutine;
            }

            foreach (var keyValue in subResponses)
            {
                var subResponse = keyValue.Value;
                // The first failing image stops the loop, so images after it are not cached; a
                // non-200 status with no error string is reported with its status code.
                if (subResponse.error != null || subResponse.statusCode != 200)
                {
                    response.error = subResponse.error ?? new InvalidOperationException("Image download failed with status " + subResponse.statusCode);
                    yield break;
                }
                cache.PutData(keyValue.Key, subResponse.bytes, subResponse.contentLength);
            }
        }

        /// <summary>
        /// Reads each image's bytes back under the same keys DownloadTo wrote: "body", "frame" and
        /// "close".
        /// </summary>
        public override void LoadFrom(DiskCache.Child cache)
        {
            foreach (var keyValue in m_Images)
            {
                keyValue.Value.data = cache.GetData(keyValue.Key);
            }
        }
    }

    /// <summary>
    /// One image of a static creative: its source URL, placement offset, scale and, once loaded,
    /// its cached bytes.
    /// </summary>
    internal sealed class ImageData : IDisposable
    {
        public int      offsetX { get; set; }
        public int      offsetY { get; set; }
        public float    scale { get; set; }
        public string   url { get; set; }
        public string   name { get; set; }
        public byte[]   data { get; set; }

        public const int kMinTextureSize = 4;
        public const float kDefaultImageScale = 1.0f;

        private bool m_Disposed = false;

        /// <summary>
        /// Offsets default to 0 and scale to 1. An offset object, when present, must be non-null.
        /// Its x and y are cast to long before narrowing to int, so they must be whole JSON
        /// numbers. Scale is parsed from its text form, so 1 and "1.5" both work, and zero or
        /// negative throws.
        /// </summary>
        public ImageData(string name, JSON json)
        {
            this.name = name;
            offsetX = 0;
            offsetY = 0;
            if (json.ContainsKey("offset")) {
                var offset = (JSON) json["offset"];
                if (offset == null)
                {
                    throw new ArgumentException("Missing image offset field");
                }
                if (offset.ContainsKey("x"))
                {
                    offsetX = Convert.ToInt32((long)offset["x"]);
                }
                if (offset.ContainsKey("y"))
                {
                    offsetY = Convert.ToInt32((long)offset["y"]);
                }
            }
            scale = kDefaultImageScale;
            if (json.ContainsKey("scale"))
            {
                scale = Convert.ToSingle(json["scale"].ToString());
                if (scale < float.Epsilon)
                {
                    throw new ArgumentException("Scale must be positive");
                }
            }
            if (!json.ContainsKey("url") || json["url"] == null)
            {
                throw new ArgumentException("Missing image url field");
            }
            url = (string)json["url"];
        }

        /// <summary>
        /// The 4 by 4 PVRTC size and format are only a start: LoadImage replaces them with the
        /// decoded image's size when data holds PNG or JPG bytes. Clamp keeps edge pixels from
        /// wrapping to the opposite side when drawn.
        /// </summary>
        public Texture2D GetTexture()
        {
            CheckDisposed();
            var texture = new Texture2D(kMinTextureSize, kMinTextureSize, TextureFormat.PVRTC_RGBA4, false);
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.LoadImage(data);
            return texture;
        }

        public void Dispose()
        {
            if (m_Disposed)
            {
                return;
            }

            url = null;
            name = null;
            data = null;
            m_Disposed = true;
        }

        void CheckDisposed()
        {
            if (m_Disposed)
            {
                throw new ObjectDisposedException("ImageData already disposed");
            }
        }
    }
}
