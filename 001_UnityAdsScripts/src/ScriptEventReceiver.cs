/*
 * Holds the shared receiver that pulse components call. Get creates a logging receiver the first
 * time none is set.
 */
using Unity.Ads.Authoring;

namespace Unity.Ads.Scripts
{
    public static class ScriptEventReceiver
    {
        private static IScriptEventReceiver _singleton;
        public static IScriptEventReceiver Get()
        {
            if (_singleton == null)
                _singleton = new LoggingScriptEventReceiver();
            return _singleton;
        }
 
        /// <summary>
        /// Passing null makes the next Get create a fresh logging receiver.
        /// </summary>
        public static void Set(IScriptEventReceiver value)
        {
            _singleton = value;
        }
    }
}
