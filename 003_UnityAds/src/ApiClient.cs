/*
 * Runs start-service and ads-service requests as coroutines on the given MonoBehaviour and leaves
 * each outcome in a caller-supplied REST.Response. Each public method builds its URL and JSON body
 * from the configuration and yields the request run through Execute. CheckReply then turns a bad
 * status into response.error. The start ping goes without credentials; the other calls send the
 * app id and signature as user name and password. configured turns true once a configuration
 * request ends with no error, and nothing in this class sets it back.
 */
using System.Collections;
using UnityEngine;

namespace Unity.Ads
{
    /// <summary>
    /// Builds and runs the requests of the start and ads services. A reply whose status is not a
    /// success (the fake 203 included) becomes the response error; an error without any reply
    /// (time-out, unreachable host) is kept as it is.
    /// </summary>
    internal sealed class ApiClient
    {
        /// <summary>
        /// These service names are passed to ServiceException to say which service failed.
        /// </summary>
        const string kStartServiceName = "service/start";
        const string kAdsServiceName = "service/ads";

        readonly MonoBehaviour m_Manager;
        readonly ConfigurationAttribute m_Config;

        public ApiClient(MonoBehaviour am, ConfigurationAttribute cfg)
        {
            m_Manager = am;
            m_Config = cfg;
        }

        /// <summary>
        /// Set only by GetConfiguration.
        /// </summary>
        public bool configured { get; private set; }

        public IEnumerator SendStart(REST.Response response)
        {
            var json = new JSON();
            json["app_id"] = m_Config.app.id;
            json["platform"] = Application.platform.ToString();
            json["unity_version"] = Application.unityVersion;
            yield return Execute(REST.Post(m_Config.startUrl + "start", json, REST.kJsonMimeType), false, response);
            // Runs only after the yielded Coroutine has finished, so the response already holds
            // the reply.
            CheckReply(kStartServiceName, response);
        }

        public IEnumerator GetConfiguration(REST.Response response)
        {
            yield return Execute(REST.Get(m_Config.adsUrl + "configuration", REST.kJsonMimeType), true, response);
            CheckReply(kAdsServiceName, response);
            // Checks response.error after CheckReply, so an error the request itself recorded also
            // leaves configured false.
            if (response.error == null)
            {
                configured = true;
            }
        }

        public IEnumerator GetInterstitial(REST.Response response)
        {
            var json = new JSON();
            json["display_class"] = DisplayUtil.displayClass;
            json["retina"] = DisplayUtil.retina;
            var orientation = CreativeData.supportedOrientation;
            // Orientation is sent only when supportedOrientation has a value, as the value's name
            // in lower case.
            if (orientation != null)
            {
                json["orientation"] = orientation.Value.ToString().ToLower();
            }
            yield return Execute(REST.Post(m_Config.adsUrl + "interstitials", json, REST.kJsonMimeType), true, response);
            CheckReply(kAdsServiceName, response);
        }

        public IEnumerator PutImpression(string interstitialId, InterstitialEventType eventType, REST.Response response)
        {
            var json = new JSON();
            json["interstitial_id"] = interstitialId;
            // The event goes out as the enum's integer value.
            json["event"] = (int)eventType;
            yield return Execute(REST.Put(m_Config.adsUrl + "impressions", json, REST.kJsonMimeType), true, response);
            CheckReply(kAdsServiceName, response);
        }

        Coroutine Execute(REST request, bool authorize, REST.Response response)
        {
            // Every request gets the configured time-out, whether or not it carries credentials.
            request.requestTimeoutMs = m_Config.requestTimeoutMs;
            if (authorize)
            {
                request.userName = m_Config.app.id;
                request.password = m_Config.app.signature;
            }
            return request.Execute(m_Manager, response);
        }

        static void CheckReply(string serviceName, REST.Response response)
        {
            var code = response.statusCode;
            // A status of 0 means no reply arrived, so whatever error the request recorded stays.
            // Codes 200 and 204 pass, while 203, 302, 404 and 500 each replace the error with a
            // ServiceException.
            if (code == 0 || (code >= 200 && code < 300 && code != 203))
            {
                return;
            }
            response.error = ServiceException.FromRESTResponse(serviceName, response);
        }
    }
}
