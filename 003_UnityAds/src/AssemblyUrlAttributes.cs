using System;
using Unity.Ads;

// The service host is a placeholder name that only the GAME_HOSTS setting resolves.
[assembly: AssemblyStartUrl("http://ads.example.invalid/v1/")]
[assembly: AssemblyAdsUrl("http://ads.example.invalid/v1/ads/")]

namespace Unity.Ads
{
    /// <summary>
    /// Default start service URL, read by CloudConstants.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
    public sealed class AssemblyStartUrlAttribute : Attribute
    {
        public readonly string url;

        public AssemblyStartUrlAttribute(string url)
        {
            this.url = url;
        }
    }

    /// <summary>
    /// Default ads service URL, read by CloudConstants.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
    public sealed class AssemblyAdsUrlAttribute : Attribute
    {
        public readonly string url;

        public AssemblyAdsUrlAttribute(string url)
        {
            this.url = url;
        }
    }
}
