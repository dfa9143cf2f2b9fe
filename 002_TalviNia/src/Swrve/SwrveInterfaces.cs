using System;
using System.Collections.Generic;

namespace Swrve
{
    /// <summary>
    /// User implemented storage interface.
    /// Implementation must be provided in order to use Swrve.
    /// Provides access to memory/preferences for reading and writing.
    /// </summary>
    public interface ISwrveStorage
    {
        /// <summary>
        /// userId is optional and defaults to null, so every implementation must accept a null
        /// userId.
        /// </summary>
        void Save(string tag, string data, string userId = null);
        string Load(string tag, string userId = null);
        void Remove(string tag, string userId = null);
    }

    /// <summary>
    /// User implemented RESTful API client.
    /// Used by Swrve to communicate with REST backend.
    /// </summary>
    public interface IRESTClient
    {
        /// <summary>
        /// Both return coroutines; the listener receives a string and a WwwDeducedError.
        /// </summary>
        System.Collections.IEnumerator Get(string url, Action<string, WwwDeducedError> listener, bool bodyExpected);
        System.Collections.IEnumerator Post(string url, byte[] encodedData, System.Collections.Hashtable headers, Action<string, WwwDeducedError> listener, bool bodyExpected);
    }

    /// <summary>
    /// Provides mouse button and pointer position input.
    /// </summary>
    public interface IInputManager
    {
        bool GetMouseButtonUp(int buttonId);
        bool GetMouseButtonDown(int buttonId);
        UnityEngine.Vector3 GetMousePosition();
    }

    public enum WwwDeducedError
    {
        /// <summary>
        /// NoError is 0, the default for an unset error value.
        /// </summary>
        NoError,
        NetworkError,
        ApplicationErrorHeader,
        ApplicationErrorBody
    }

    public enum WwwExpectedResponse
    {
        BodyExpected,
        NoBodyExpected
    }

}
