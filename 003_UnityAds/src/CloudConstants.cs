/*
 * Holds fixed settings for the ads code and values read once from the running assembly. The static
 * constructor takes the assembly version. It uses the product attribute as the informational
 * version, or the version text when that attribute is absent. It also reads the start and ads URLs
 * from two custom attributes, and each URL stays null when its attribute is absent.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Unity.Ads
{
    public static class CloudConstants
    {
        public const string kAdsCacheDirectoryName = "CachedInterstitials";
        public const int kAdsRequestTimeoutMs = 15000;

        public static readonly System.Version kMinimumUnityVersion = new System.Version(4, 2, 1);

        public static readonly System.Version kUnityVersion
            = new System.Version(Regex.Replace(Application.unityVersion, "[a-zA-Z]+", "."));

        public static readonly System.Version kVersion;
        public static readonly string kInformationalVersion;

        public static readonly string kStartUrl;
        public static readonly string kAdsUrl;

        static CloudConstants()
        {
            var assembly = Assembly.GetExecutingAssembly();
            kVersion = assembly.GetName().Version;

            {
                var attr = assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attr.Length > 0)
                {
                    var product = (AssemblyProductAttribute) attr[0];
                    kInformationalVersion = product.Product;
                }
                else
                {
                    kInformationalVersion = kVersion.ToString();
                }
            }

            {
                // Only the first attribute found is used; with none, kStartUrl keeps its default
                // null.
                var attr = assembly.GetCustomAttributes(typeof(AssemblyStartUrlAttribute), false);
                if (attr.Length > 0)
                {
                    var productionUrl = (AssemblyStartUrlAttribute) attr[0];
                    kStartUrl = productionUrl.url;
                }
            }

            {
                var attr = assembly.GetCustomAttributes(typeof(AssemblyAdsUrlAttribute), false);
                if (attr.Length > 0)
                {
                    var productionUrl = (AssemblyAdsUrlAttribute) attr[0];
                    kAdsUrl = productionUrl.url;
                }
            }
        }
    }
}
