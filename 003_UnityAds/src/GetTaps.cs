/*
 * Tap probe that returns true on a tap and writes its screen position.
 */
using UnityEngine;

namespace Unity.Ads
{
    internal delegate bool GetTaps(ref Vector3 position);
}
