/*
 * Display classes that EmulateDisplayClass can force; they are lowercased to match DisplayUtil
 * constants.
 */
namespace Unity.Ads
{
    public enum EmulatedDisplayClass
    {
        Tablet = 0,
        Phone = 1
    }
}
