/*
 * Two creative orientations, portrait and landscape, with fixed numeric values.
 */
namespace Unity.Ads
{
    internal enum CreativeOrientation
    {
        Portrait = 0,
        Landscape = 1
    }
}
