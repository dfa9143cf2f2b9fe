/*
 * Exception type that carries only a message string, passed to the base.
 */
using System;

namespace Unity.Ads
{
    internal class UnavailableCreativeException : Exception
    {
        public UnavailableCreativeException(string error) : base(error) {}
    }
}
