/*
 * Serializable choice between static and scene interstitials, with fixed values.
 */
using System;

namespace Unity.Ads
{
    [Serializable]
    internal enum InterstitialKind
    {
        Static = 0,
        Scene = 1
    }
}
