/*
 * Callback that receives one value of type T. It is contravariant, so broader handlers fit.
 */
namespace Unity.Ads
{
    public delegate void DataCallback<in T>(T data);
}
