// Stand-in for the outside logging code: reports failed assertions through Trace.
namespace NationalInstruments.Core
{
    using System.Diagnostics;

    public static class Log
    {
        /// <summary>
        /// Reports <paramref name="id"/> and <paramref name="message"/> when
        /// <paramref name="condition"/> is false.
        /// </summary>
        public static void Assert(uint id, bool condition, string message)
        {
            if (!condition)
            {
                Trace.TraceError("Assertion {0} failed: {1}", id, message);
            }
        }
    }
}
