/*
 * Stand-in for the engine's Debug log: messages and exceptions go to the standard console streams.
 */
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => System.Console.WriteLine(message);

        public static void LogException(Exception exception) => System.Console.Error.WriteLine(exception);
    }
}
