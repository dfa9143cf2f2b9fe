using UnityEngine;

/// <summary>
/// event classes implement this interface to handle feedback
/// events from TapjoyEventDispatcher
/// </summary>
public interface ITapjoyEvent
{

    // called from the dispatcher to notify success or failure of the event
    void SendEventSucceeded(TapjoyEvent tapjoyEvent, bool contentIsAvailable);
    /// <summary>
    /// Success reports whether content is available; failure carries an error string.
    /// </summary>
    void SendEventFailed(TapjoyEvent tapjoyEvent, string error);

}
