/*
 * Wraps the native benchmark library for managed callers. Each public method copies its string
 * arguments into unmanaged buffers with StringToHGlobalAuto, calls one native entry point inside a
 * try whose empty catch swallows any exception, frees the buffers, and returns a default (0, null
 * or -1) if the call threw. Scores live in state on the native side. LoadScore reads a file into
 * it, SaveScore and GetScore set or read single entries, and WriteScore stores it back, so a load
 * must come first for the others to work on that file. Strings returned by native code are copied
 * to managed memory and then handed back through galbevio_freeData.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using AOT;

namespace Galbevio.Benchmark
{
    class BenchmarkLib
    {
        /// <summary>
        /// Every extern below binds to this library name. If the library cannot be found, the
        /// runtime throws when an entry point is first called, and the wrappers' empty catch blocks
        /// turn that into their default result.
        /// </summary>
        private const string DLL_NAME = "abenchmark3d";

        [DllImport(DLL_NAME)]
        private static extern int galbevio_benchmark(int type, IntPtr path);

        [DllImport(DLL_NAME)]
        private static extern int galbevio_loadScores(IntPtr path);

        [DllImport(DLL_NAME)]
        private static extern void galbevio_writeScores(IntPtr path);

        [DllImport(DLL_NAME)]
        private static extern void galbevio_finishScores();

        [DllImport(DLL_NAME)]
        private static extern void galbevio_resetScores();

        [DllImport(DLL_NAME)]
        private static extern void galbevio_saveScore(int uid, int score);

        [DllImport(DLL_NAME)]
        private static extern int galbevio_getScore(int uid);

        [DllImport(DLL_NAME)]
        private static extern IntPtr galbevio_getData(IntPtr path);

        [DllImport(DLL_NAME)]
        private static extern void galbevio_freeData(IntPtr path);

        [DllImport(DLL_NAME)]
        private static extern int galbevio_saveData(IntPtr path, IntPtr data);

        [DllImport(DLL_NAME)]
        private static extern IntPtr galbevio_loadData(IntPtr path);

        [DllImport(DLL_NAME)]
        private static extern IntPtr galbevio_getString(IntPtr val1, int val2, int val3);

        [DllImport(DLL_NAME)]
        private static extern int galbevio_autoRun();

        [DllImport(DLL_NAME)]
        private static extern int galbevio_isLowMemory();

        [DllImport(DLL_NAME)]
        private static extern void galbevio_finishCallBack(IntPtr path, IntPtr data1, IntPtr data2);

        [DllImport(DLL_NAME)]
        private static extern void galbevio_startCallBack(IntPtr data);

        /// <summary>
        /// Path strings go out as unmanaged copies from StringToHGlobalAuto. FreeHGlobal sits
        /// after the try, so the buffer is freed even if the native call throws.
        /// </summary>
        public static int Benchmark(int type, String path)
        {
            // A failed call leaves 0. BenchmarkTest.Test then computes 0 * 1000 + 0.5, which
            // truncates back to 0.
            int speed = 0;
            IntPtr buf = Marshal.StringToHGlobalAuto(path);
            try
            {
                speed = galbevio_benchmark(type, buf);
            }
            catch { }
            Marshal.FreeHGlobal(buf);

            return speed;
        }

        /// <summary>
        /// The native return buffer is copied to a managed string before galbevio_freeData releases
        /// it, so the order of those two lines matters.
        /// </summary>
        public static String GetData(String rawData)
        {
            // Stays null if galbevio_getData or the string copy throws.
            String val = null;
            IntPtr path = Marshal.StringToHGlobalAuto(rawData);
            try
            {
                IntPtr data = galbevio_getData(path);

                // PtrToStringAuto reads up to the terminating null character and yields null for a
                // zero pointer.
                val = Marshal.PtrToStringAuto(data);
                galbevio_freeData(data);
            }
            catch { }
            Marshal.FreeHGlobal(path);

            return val;
        }

        /// <summary>
        /// Same steps as GetData, but with galbevio_loadData: copy the returned buffer first, then
        /// release it with galbevio_freeData.
        /// </summary>
        public static String LoadData(String dataFile)
        {
            String val = null;
            IntPtr path = Marshal.StringToHGlobalAuto(dataFile);
            try
            {
                IntPtr data = galbevio_loadData(path);

                val = Marshal.PtrToStringAuto(data);
                galbevio_freeData(data);
            }
            catch { }
            Marshal.FreeHGlobal(path);

            return val;
        }

        public static int SaveData(String dataFile, String data)
        {
            // Callers get -1 whenever the native call throws; otherwise the native result is
            // passed through unchanged.
            int ret = -1;
            IntPtr path = Marshal.StringToHGlobalAuto(dataFile);
            // Both buffers are allocated before the try and both are freed after it, in allocation
            // order.
            IntPtr rawData = Marshal.StringToHGlobalAuto(data);
            try
            {
                ret = galbevio_saveData(path, rawData);
            }
            catch { }

            Marshal.FreeHGlobal(path);
            Marshal.FreeHGlobal(rawData);
            return ret;
        }

        public static int GetScore(int uid)
        {
            // A failed call yields 0, the same value a stored score of 0 would give.
            int val = 0;
            try
            {
                val = galbevio_getScore(uid);
            }
            catch { }

            return val;
        }

        /// <summary>
        /// Reads the score file into the native score state that SaveScore, GetScore, ResetScore
        /// and WriteScore then work on. Returns 0 if the call throws.
        /// </summary>
        public static int LoadScore(String scoreFile)
        {
            int val = 0;
            IntPtr path = Marshal.StringToHGlobalAuto(scoreFile);
            try
            {
                val = galbevio_loadScores(path);
            }
            catch { }
            Marshal.FreeHGlobal(path);

            return val;
        }

        public static void FinishScore()
        {
            try
            {
                galbevio_finishScores();
            }
            catch { }
        }

        public static void ResetScore()
        {
            try
            {
                galbevio_resetScores();
            }
            catch { }
        }

        /// <summary>
        /// BenchmarkTest.UpdateScore passes the TestingItem number as uid.
        /// </summary>
        public static void SaveScore(int uid, int score)
        {
            try
            {
                galbevio_saveScore(uid, score);
            }
            catch { }
        }

        /// <summary>
        /// Writes the native score state out to the given file. Nothing is returned, so the caller
        /// never sees a failed write.
        /// </summary>
        public static void WriteScore(String scoreFile)
        {
            IntPtr path = Marshal.StringToHGlobalAuto(scoreFile);
            try
            {
                galbevio_writeScores(path);
            }
            catch { }
            Marshal.FreeHGlobal(path);
        }

        public static int IsLowMemory()
        {
            int val = 0;
            try
            {
                val = galbevio_isLowMemory();
            }
            catch { }
            return val;
        }

        /// <summary>
        /// All three strings are copied before the call and freed after it. BenchmarkTest.Finish
        /// passes the score file name and two names built from it.
        /// </summary>
        public static void FinishCallBack(String path, String data1, String data2)
        {
            IntPtr p1 = Marshal.StringToHGlobalAuto(path);
            IntPtr p2 = Marshal.StringToHGlobalAuto(data1);
            IntPtr p3 = Marshal.StringToHGlobalAuto(data2);
            try
            {
                galbevio_finishCallBack(p1, p2, p3);
            }
            catch { }
            Marshal.FreeHGlobal(p1);
            Marshal.FreeHGlobal(p2);
            Marshal.FreeHGlobal(p3);
        }

        /// <summary>
        /// Unlike the other wrappers, this is an instance method, so a caller needs a BenchmarkLib
        /// object to use it.
        /// </summary>
        public void StartCallBack(string data)
        {
            IntPtr d = Marshal.StringToHGlobalAuto(data);
            try
            {
                galbevio_startCallBack(d);
            }
            catch { }
            Marshal.FreeHGlobal(d);
        }
    }
}
