/*
 * Two hooks: one for a session starting, one for a completed Facebook login.
 */
using UnityEngine;

public interface ICommonSwrveEventCallbacks
{
    void OnSessionStart();
    void OnFacebookLoggedIn();
}
