/*
 * Exception type that adds no members of its own to Exception.
 */
using System;

namespace Unity.Ads.Scripts
{
    internal class InvalidateOnGUIException : Exception
    {
    }
}
