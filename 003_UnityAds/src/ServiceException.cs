/*
 * Exception for a failed service call, built directly or from a REST response, that keeps the
 * service name, status code and details as readonly fields. Its message reads message
 * (service,code): details, for example Bad request (ads,400): missing field.
 */
using System;

namespace Unity.Ads
{
    public sealed class ServiceException : InvalidOperationException
    {
        public ServiceException(string serviceName, int statusCode, string message, string details)
            : base(String.Format("{0} ({1},{2}): {3}", message, serviceName, statusCode, details))
        {
            this.serviceName = serviceName;
            this.statusCode = statusCode;
            this.details = details;
        }

        public readonly string details;
        public readonly string serviceName;
        public readonly int statusCode;

        internal static ServiceException FromRESTResponse(string serviceName, REST.Response response)
        {
            string message = null;
            string details = null;

            if (response.json != null)
            {
                message = response.json.ToString("message");
            }

            // When the body yields no message, a 401 maps to an app id error and any other code to
            // the status description, with the transport error message or an empty string as
            // details.
            if (message == null)
            {
                message = response.statusCode == 401
                          ? "Unknown \"App Id\" or invalid \"App Signature\""
                          : response.statusDescription;

                details = response.error == null ? String.Empty : response.error.Message;
            }
            else
            {
                // Details are the serialized items of the details array joined by commas, or the
                // whole body when that array is empty.
                JSON[] definitions = response.json.ToArray<JSON>("details");
                if (definitions.Length > 0)
                {
                    string[] reasons = new string[definitions.Length];
                    int i = 0;

                    foreach (JSON definition in definitions)
                    {
                        reasons[i++] = definition.serialized;
                    }
                    details = string.Join(",", reasons);
                }
                else
                {
                    details = response.json.serialized;
                }
            }

            if (serviceName.StartsWith("service/"))
            {
                // Strips the 8-character prefix, so service/ads becomes ads.
                serviceName = serviceName.Remove(0, 8);
            }

            return new ServiceException(serviceName, response.statusCode, message, details);
        }
    }
}
