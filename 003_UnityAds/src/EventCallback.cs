/*
 * Parameterless callback that signals an event without any data.
 */
namespace Unity.Ads
{
    public delegate void EventCallback();
}
