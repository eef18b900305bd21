/*
 * Writes a debug message to standard output as one line.
 */
using System;

namespace LauncherBase
{
    public static class ConsoleDebug
    {
        public static void WriteLine(string msg)
        {
            Console.WriteLine(msg);
        }
    }
}
