using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Unity.Ads
{
    internal class REST
    {
        /// <summary>
        /// Outcome of one request. Set may run only once until Clear resets every field.
        /// </summary>
        public class Response
        {
            bool m_Set;

            public Exception error { get; set; }
            public string status { get; private set; }
            public int statusCode { get; private set; }
            public string statusDescription { get; private set; }
            public string contentType { get; private set; }
            public long contentLength { get; private set; }
            public byte[] bytes { get; private set; }
            public JSON json { get; private set; }

            public void Clear()
            {
                error = null;
                status = null;
                statusCode = 0;
                statusDescription = null;
                contentType = null;
                contentLength = 0;
                bytes = null;
                json = null;
                m_Set = false;
            }

            public void Set(WWW www, long timeout)
            {
                if (m_Set)
                {
                    throw new InvalidOperationException("Already set response values");
                }

                m_Set = true;

                if (!www.isDone)
                {
                    // The polling loop stopped at the deadline, so no headers or body are read.
                    error = new TimeoutException("No response received within " + timeout + "ms");
                    if (statusDescription == null)
                    {
                        statusDescription = "Timeout";
                    }

                    return;
                }

                ParseHeaders(www.responseHeaders);

                if (!string.IsNullOrEmpty(www.error))
                {
                    // A 401 leaves error null so callers see the status code instead;
                    // ServiceException turns that code into an app id message.
                    if (statusCode != 401)
                    {
                        error = new InvalidOperationException(www.error);
                    }

                    return;
                }

                // A missing Content-Length header leaves the length at 0, so the body is not read
                // even if data arrived.
                if (contentLength <= 0)
                {
                    return;
                }

                ParseBody(www.bytes);

                // A real status line or a JSON parse error means no status needs to be inferred.
                if (status != null || error != null)
                {
                    return;
                }

                // Without a status line, a JSON body that holds both message and details is
                // treated as an error reply (203) and anything else as success (200), so status
                // reads for example Fake 200 OK.
                if (json != null && json.ContainsKey("message") && json.ContainsKey("details"))
                {
                    statusCode = 203; // Non-authoritative error
                    statusDescription = "Non-Authoritative Information";
                }
                else
                {
                    statusCode = 200; // Successful response
                    statusDescription = "OK";
                }

                status = "Fake " + statusCode + " " + statusDescription;
            }

            void ParseHeaders(IDictionary<string, string> headers)
            {
                string headerValue;

                // The status line is read from a STATUS entry, or from NULL when STATUS is absent.
                if (headers.TryGetValue("STATUS", out headerValue) || headers.TryGetValue("NULL", out headerValue))
                {
                    string[] elements;

                    status = headerValue;
                    // Splitting into at most three parts keeps spaces in the reason together:
                    // HTTP/1.1 404 Not Found gives 404 and Not Found.
                    elements = status.Split(new [] {' '}, 3);

                    if (elements.Length != 3)
                    {
                        Log.Warning("Unable to parse STATUS: {0}", status);
                    }
                    else
                    {
                        // Convert.ToInt32 throws FormatException if the middle part is not
                        // numeric; codes outside 100 to 599 are only logged.
                        statusCode = Convert.ToInt32(elements[1]);
                        if (statusCode < 100 || statusCode > 599)
                        {
                            Log.Warning("Strange status code: {0}", status);
                        }
                        statusDescription = elements[2];
                    }
                }

                if (headers.TryGetValue("CONTENT-TYPE", out headerValue))
                {
                    string[] elements = headerValue.Split(new [] {';'});
                    // Keeps only the media type, so application/json; charset=utf-8 becomes
                    // application/json.
                    contentType = elements[0].Trim().ToLower();
                }

                if (headers.TryGetValue("CONTENT-LENGTH", out headerValue))
                {
                    contentLength = Convert.ToInt64(headerValue);
                }
            }

            void ParseBody(byte[] body)
            {
                bytes = body;

                // The bytes are always kept, but only an exact application/json type is parsed.
                if (contentType != kJsonMimeType)
                {
                    return;
                }

                JSON jsonResult;
                Exception errorResult;

                if (Serializer.TryDeserializeToJson(bytes, out jsonResult, out errorResult))
                {
                    json = jsonResult;
                }
                else
                {
                    error = errorResult;
                }
            }

            public override string ToString()
            {
                string result;

                if (!m_Set)
                {
                    result = "has not been set";
                }
                else if (error != null)
                {
                    result = error.Message;
                }
                else
                {
                    result = string.Format("{0} ({1}) with {2} bytes of {3} ({4})",
                                           statusDescription, statusCode, contentLength, contentType,
                                           json == null ? "not parsed" : "parsed");
                }

                return "REST.Response: " + result;
            }
        }

        /// <summary>
        /// Carries the intended verb for any method other than GET and POST, such as PUT.
        /// </summary>
        const string kOriginalMethodKey = "X-Original-Method";

        public const string kJsonMimeType = "application/json";
        public const int kDefaultRequestTimeoutMs = 15000;
        public const int kDefaultMaxNumRedirects = 3;

        readonly string m_Method;
        readonly string m_Url;
        /// <summary>
        /// Hashtable.Add throws on a repeated key, so the headers that Execute adds must not
        /// already be present.
        /// </summary>
        readonly Hashtable m_Headers = new Hashtable(5);

        bool m_Executed;
        byte[] m_RequestBody;
        string m_UserAgent;

        /// <summary>
        /// Built once from device, OS and Unity version; the userAgent setter appends to the same
        /// prefix.
        /// </summary>
        static readonly string m_DefaultUserAgent = CreateUserAgent(null);
        static readonly Version m_MinimumUrlCredentialsUnityVersion = new Version(4, 5);

        REST(string method, string url, string acceptContentType)
        {
            m_Method = method;
            m_Url = url;
            requestTimeoutMs = kDefaultRequestTimeoutMs;
            maxNumRedirects = kDefaultMaxNumRedirects;
            if (method != "GET" && method != "POST")
            {
                m_Headers.Add(kOriginalMethodKey, method);
            }
            if (acceptContentType != null)
            {
                m_Headers.Add("Accept", acceptContentType);
            }
            m_UserAgent = m_DefaultUserAgent;
        }

        public string userAgent
        {
            set
            {
                m_UserAgent = CreateUserAgent(value);
            }
            get
            {
                return m_UserAgent;
            }
        }

        public int requestTimeoutMs { get; set; }
        public int maxNumRedirects { get; set; }
        public string userName { get; set; }
        public string password { get; set; }

        public static REST Post(string url, byte[] data, string contentType, string acceptContentType)
        {
            var request = new REST("POST", url, acceptContentType) {m_RequestBody = data};
            request.m_Headers.Add("Content-Type", contentType);
            return request;
        }

        public static REST Post(string url, JSON json, string acceptContentType)
        {
            // The JSON overloads serialize to UTF-8 and send the result as application/json.
            return Post(url, Serializer.SerializeFrom(json), kJsonMimeType, acceptContentType);
        }

        public static REST Get(string url, string acceptContentType)
        {
            return new REST("GET", url, acceptContentType);
        }

        public static REST Put(string url, byte[] data, string contentType, string acceptContentType)
        {
            var request = new REST("PUT", url, acceptContentType) {m_RequestBody = data};
            request.m_Headers.Add("Content-Type", contentType);
            return request;
        }

        public static REST Put(string url, JSON json, string acceptContentType)
        {
            return Put(url, Serializer.SerializeFrom(json), kJsonMimeType, acceptContentType);
        }

        public Coroutine Execute(MonoBehaviour manager, Response response)
        {
            // Each REST object runs once, so a second Execute throws before any coroutine starts.
            if (m_Executed)
            {
                throw new InvalidOperationException("Already executed");
            }

            m_Executed = true;

            // The returned Coroutine lets callers yield until the response has been set.
            return manager.StartCoroutine(Execute(response));
        }

        IEnumerator Execute(Response response)
        {
            string credentials = String.Empty;
            string url = m_Url;

            // On the iPhone player with Unity below 4.5, credentials go into the URL, and only
            // when both name and password are set; elsewhere they go into a Basic header.
            if (Application.platform == RuntimePlatform.IPhonePlayer &&
                CloudConstants.kUnityVersion < m_MinimumUrlCredentialsUnityVersion)
            {
                if (userName != null && password != null)
                {
                    url = SetUrlCredentials(url, userName, password);
                }
            }
            else
            {
                if (userName != null)
                {
                    // Either part may be absent: a name alone gives user, a password alone gives
                    // :pw, and both give user:pw before Base64 encoding.
                    credentials += userName;
                }
                if (password != null)
                {
                    credentials += ":" + password;
                }
                if (credentials.Length > 0)
                {
                    m_Headers.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials)));
                }
            }
            m_Headers.Add("User-Agent", userAgent);
            // RFC 1123 format, as produced by the r specifier.
            m_Headers.Add("Date", DateTime.UtcNow.ToString("r"));

            if (Log.debugEnabled)
            {
                // Logs m_Url rather than the local url, which may carry credentials.
                Log.Debug("REST {0} {1} with {2} bytes", m_Method, m_Url, m_RequestBody == null ? 0 : m_RequestBody.Length);
            }

            using (WWW www = new WWW(url, m_RequestBody, m_Headers))
            {
                DateTime deadLine = DateTime.UtcNow.AddMilliseconds(requestTimeoutMs);

                // Yields once per frame until the request finishes or the deadline passes; Set
                // then tells the two cases apart by isDone.
                while (!www.isDone && DateTime.UtcNow < deadLine)
                {
                    yield return null;
                }

                response.Set(www, requestTimeoutMs);
            }
        }

        static string SetUrlCredentials(string url, string username, string password)
        {
            int index = url.IndexOf(':');
            string protocol = url.Substring(0, index);

            url = url.Substring(index + 3);
            username = WWW.EscapeURL(username);
            password = WWW.EscapeURL(password);

            return protocol + "://" + username + ":" + password + "@" + url;
        }

        static string CreateUserAgent(string customAgent)
        {
            string prefix = "UnityREST/" + CloudConstants.kVersion + " (" + SystemInfo.deviceModel + "; " +
                            SystemInfo.operatingSystem + "; Unity " + Application.unityVersion + ")";
            // A null or empty custom agent leaves just the prefix; otherwise the custom agent is
            // appended after a space.
            return String.IsNullOrEmpty(customAgent) ? prefix : prefix + " " + customAgent;
        }
    }
}
