/*
 * Writes through the engine's Debug log with the context appended in parentheses; LogError leaves
 * the context out when it is null.
 */
using UnityEngine;

namespace Bowser
{
    public static class BowserLog
    {
        public static void Log(string message, object context)
        {
            Debug.Log($"{message} ({context})");
        }

        public static void LogError(string message, object context = null)
        {
            Debug.LogError(context == null ? message : $"{message} ({context})");
        }
    }
}
