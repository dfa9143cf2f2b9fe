/*
 * Empty marker component that InstatiateOnPulse adds to every clone it makes.
 */
using UnityEngine;

namespace Unity.Ads.Scripts
{
    internal class DestroyOnCloseInterstitial : MonoBehaviour
    {
    }
}
