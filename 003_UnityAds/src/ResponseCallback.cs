/*
 * Callback that receives a result object alongside an exception argument.
 */
using System;

namespace Unity.Ads
{
    internal delegate void ResponseCallback(object data, Exception error);
}
