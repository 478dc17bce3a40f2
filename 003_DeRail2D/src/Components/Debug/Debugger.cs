using System;

namespace DeRail_2D.Components.Debug
{
    /// <summary>
    /// The engine's debug output.
    /// </summary>
    public static class Debugger
    {
        public static void WriteLine(string text)
        {
            Console.WriteLine(text);
        }
    }
}
