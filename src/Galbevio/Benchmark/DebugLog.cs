/*
 * Gates Unity console logging behind one static flag: log and logError print only after
 * enable(true), and the flag starts false.
 */
using UnityEngine;  

namespace Galbevio.Benchmark
{
	public class DebugLog
	{
        private static bool DEBUG;

        public static void enable(bool val)
        {
            DEBUG = val;
        }

        public static bool isEnabled()
        {
            return DEBUG;
        }

        public static void log(object val)
        {
            if (DEBUG) Debug.Log(val);
        }

        public static void logError(object val)
        {
            if (DEBUG) Debug.LogError(val);
        }
	}
}
