/*
 * Callback that receives the exception which ended an operation.
 */
using System;

namespace Unity.Ads
{
    public delegate void ErrorCallback(Exception error);
}
