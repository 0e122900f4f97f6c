using System;
using System.Collections.Generic;
using Assets.Resources.Scripts.Controls;
using UnityEngine;

namespace Assets.Resources.Scripts.Utils
{
    /// <summary>
    /// The game's log: messages of the active categories go to the Unity console, errors always do.
    /// </summary>
    public static class SimpleLogger
    {
        public static List<LogType> activeLogs = new List<LogType> {LogType.ERRORS, LogType.EVENTS};

        public static void Log(LogType type, string message)
        {
            if (activeLogs.Contains(type))
                Debug.Log("[" + type + "] " + message);
        }

        public static void Log(string message)
        {
            Log(LogType.DEBUG, message);
        }

        public static void Error(string message)
        {
            Debug.LogError(message);
        }

        public static void Error(Exception e)
        {
            Debug.LogError(e);
        }

        public static void Error(string message, Exception e)
        {
            Debug.LogError(message + "\n" + e);
        }

        public static void CriticalError(Exception e)
        {
            Error("Critical error", e);
        }

        public static void CriticalError(string message, Exception e)
        {
            Error("Critical error: " + message, e);
        }

        /// <summary>
        /// Logs the error and tells the player about it with the given message.
        /// </summary>
        public static void CriticalError(string message, string userMessage)
        {
            Error("Critical error: " + message);
            MessageControl.showMessageBox("Ошибка", userMessage);
        }
    }
}
