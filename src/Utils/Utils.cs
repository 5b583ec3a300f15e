/*
 * Gives the version of the assembly holding Utils, and an error log that writes an exception's
 * full text to Trace.
 */
using System;
using System.Diagnostics;

namespace Rendazo.Utils.Classes
{
    public static class Utils
    {
        public static Version GetVersion() => typeof(Utils).Assembly.GetName().Version;
    }

    /// <summary>The program's default log.</summary>
    public static class DefaultLogging
    {
        public static void Log(Exception ex) => Trace.TraceError(ex.ToString());
    }

    public class InvalidEnumValueException : Exception { }
}
