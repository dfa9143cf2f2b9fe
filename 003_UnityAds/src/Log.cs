/*
 * Filters messages by a static level and writes the rest to Unity's console with a timestamp and a
 * level tag. The level defaults to All, the enum's zero value, so everything is logged until it is
 * raised; None silences all four methods.
 */
using System;
using UnityEngine;

namespace Unity.Ads
{
    internal class Log
    {
        public enum Level
        {
            All = 0,
            Debug = 1,
            Info = 2,
            Warning = 3,
            Error = 4,
            None = 5
        }

        public static Level level { get; set; }

        public static bool debugEnabled
        {
            get { return level <= Level.Debug; }
        }

        public static void Debug(string text, params object[] args)
        {
            // Each method logs when the level is at or below its own rank, so at Warning only
            // warnings and errors appear.
            if (level <= Level.Debug)
            {
                UnityEngine.Debug.Log(FormatWithTimeStamp(" DBG: ", text, args));
            }
        }

        public static void Info(string text, params object[] args)
        {
            if (level <= Level.Info)
            {
                UnityEngine.Debug.Log(FormatWithTimeStamp(" ", text, args));
            }
        }

        public static void Warning(string text, params object[] args)
        {
            if (level <= Level.Warning)
            {
                UnityEngine.Debug.LogWarning(FormatWithTimeStamp(" WRN: ", text, args));
            }
        }

        public static void Error(string text, params object[] args)
        {
            if (level <= Level.Error)
            {
                UnityEngine.Debug.LogError(FormatWithTimeStamp(" ERR: ", text, args));
            }
        }

        static string FormatWithTimeStamp(string label, string text, params object[] args)
        {
            // Text goes through String.Format only when arguments are given, so braces in a plain
            // message are printed literally.
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ff") + label
                + (args.Length > 0 ? String.Format(text, args) : text);
        }
    }
}
