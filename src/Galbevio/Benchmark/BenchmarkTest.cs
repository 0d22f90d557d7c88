/*
 * Runs single benchmark tests and keeps their scores through one shared instance. Test picks a
 * path by TestingItem. CPU, memory, storage and image-decode items go to the native library with a
 * path string. Fish-eye and blur instead run a compute-shader effect over a texture repeatedly for
 * five seconds and report runs per second. The score methods drive the native score state in load,
 * change, write order, and Finish writes the file remembered by LoadScore before making the native
 * finish call.
 */
using System;
using UnityEngine;
using Galbevio.Benchmark.Image;
using System.Diagnostics;

namespace Galbevio.Benchmark
{
    public class BenchmarkTest
    {
        public enum ScoreItem
        {
            SCORE_RAM = 100,
            SCORE_CPU_MATH = 101,
            SCORE_CPU_APP = 102,
            SCORE_CPU_MULTI = 103,
            SCORE_UX_SECURE = 104,
            SCORE_UX_DATA = 105,
            SCORE_UX_GAME = 106,
            SCORE_UX_IMG = 107,
            SCORE_UX_IO = 108,
            SCORE_UX_UI = 109,
            SCORE_3D_GARDEN = 110,
            SCORE_3D_MAROONED = 111,
            SCORE_3D_COASTLINE = 112,
            SCORE_3D_REFINERY = 113,
            SCORE_3D_TERRACOTTA = 114,
            SCORE_TOTAL = 115,
        }

        /// <summary>
        /// These numbers go to native code unchanged, both as the benchmark type and, through
        /// UpdateScore, as the score uid. Changing a value changes what the native side sees.
        /// </summary>
        public enum TestingItem
        {
            TESTING_RAM_SPEED = 1,
            TESTING_RAM_ACCESS = 2,
            TESTING_FFT = 3,
            TESTING_GEMM = 4,
            TESTING_MAP = 5,
            TESTING_HASH = 6,
            TESTING_PNG_DECODE = 7,
            TESTING_PHYSICS_2D = 8,
            TESTING_PHYSICS_3D = 9,
            TESTING_MULTITHREAD = 10,
            TESTING_MULTITASK = 11,
            TESTING_STORAGE = 12,
            TESTING_DATABASE = 13,
            TESTING_XML = 14,
            TESTING_JSON = 15,
            TESTING_SECURE = 16,
            TESTING_CHINESE_CHESS = 17,
            TESTING_CHESS = 18,
            TESTING_GOBANG = 19,
            TESTING_IMG_DECODE = 20,
            TESTING_IMG_FISHEYE = 21,
            TESTING_IMG_BLUR = 22,
            TESTING_GARDEN = 23,
            TESTING_MAROONED = 24,
            TESTING_RANDOM_IO = 25,
            TESTING_SEQUENCE_IO = 26,
            TESTING_UI_DELAY = 27,
            TESTING_UI_WEBVIEW = 28,
            TESTING_UI_QRCODE = 29,
            TESTING_COASTLINE = 30,
            TESTING_REFINERY = 31,
            TESTING_ROM_SEQUENCE_SEQUENCE = 32,
            TESTING_ROM_SEQUENCE_WRITE = 33,
            TESTING_ROM_RANDOM_READ = 34,
            TESTING_ROM_RANDOM_WRITE = 35,
            TESTING_TERRACOTTA = 36,
            TESTING_RAM_SIZE = 37,
            TESTING_STORAGE_SIZE = 38,
        }

        public BenchmarkTest() { }

        /// <summary>
        /// Set by LoadScore and read by WriteScore and Finish. It is null until LoadScore has run,
        /// and while it is null WriteScore does nothing.
        /// </summary>
        private string scoreFile;

        private static object _lock = new System.Object();

        private static volatile BenchmarkTest _instance = null;

        /// <summary>
        /// Starts at -1, so IsLowShadow reports false until the field holds a positive value.
        /// </summary>
        private int lowShadow = -1;

        public static BenchmarkTest Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        // Checked again under the lock so that two threads which both saw null
                        // create only one instance. The field is volatile so the published
                        // reference is visible to other threads.
                        if (_instance == null) _instance = new BenchmarkTest();
                    }
                }

                return _instance;
            }
        }

        public bool IsLowShadow()
        {
            return (lowShadow > 0);
        }

        public int LoadScore(string scoreFile)
        {
            this.scoreFile = scoreFile;
            return BenchmarkLib.LoadScore(scoreFile);
        }

        /// <summary>
        /// Loads the file first so that SaveScore edits the state read from this file, then writes
        /// that state back to the same file.
        /// </summary>
        public void UpdateScore(TestingItem item, string scoreFile, int score)
        {
            BenchmarkLib.LoadScore(scoreFile);
            BenchmarkLib.SaveScore((int)item, score);
            BenchmarkLib.WriteScore(scoreFile);
        }

        public void ResetScoreFile(string scoreFile)
        {
            BenchmarkLib.LoadScore(scoreFile);
            BenchmarkLib.ResetScore();
            BenchmarkLib.WriteScore(scoreFile);
        }

        public void WriteScore()
        {
            if (this.scoreFile != null) BenchmarkLib.WriteScore(this.scoreFile);
        }

        /// <summary>
        /// The native score state is finished before the remembered file is written. The callback
        /// then gets this method's scoreFile plus two derived names; for example, scores gives
        /// scores1 and scores2.
        /// </summary>
        public void Finish(string scoreFile)
        {
            BenchmarkLib.FinishScore();
            WriteScore();
            BenchmarkLib.FinishCallBack(scoreFile, scoreFile + "1", scoreFile + "2");
        }

        /// <summary>
        /// args must fit the item: a path string for the native items, or a ComputeShader followed
        /// by a Texture for fish-eye and blur. Items with no case here, such as TESTING_GARDEN,
        /// return 0.
        /// </summary>
        public int Test(TestingItem item, params object[] args)
        {
            int speed = 0;
            switch (item)
            {
                case TestingItem.TESTING_RAM_SPEED:
                case TestingItem.TESTING_RAM_ACCESS:
                case TestingItem.TESTING_FFT:
                case TestingItem.TESTING_GEMM:
                case TestingItem.TESTING_MAP:
                case TestingItem.TESTING_HASH:
                case TestingItem.TESTING_PNG_DECODE:
                case TestingItem.TESTING_PHYSICS_2D:
                case TestingItem.TESTING_PHYSICS_3D:
                case TestingItem.TESTING_MULTITHREAD:
                case TestingItem.TESTING_MULTITASK:
                case TestingItem.TESTING_STORAGE:
                case TestingItem.TESTING_IMG_DECODE:
                case TestingItem.TESTING_RANDOM_IO:
                case TestingItem.TESTING_SEQUENCE_IO:
                    // The cast and the index are not guarded, so a wrong or missing args element
                    // throws out of Test.
                    speed = BenchmarkLib.Benchmark((int)item, (string)args[0]);
                    break;
                case TestingItem.TESTING_IMG_FISHEYE:
                    speed = TestImageFishEye(args); break;
                case TestingItem.TESTING_IMG_BLUR:
                    speed = TestImageBlur(args); break;
            }

            // Since speed is an int, this only affects 0 and negatives: 0 stays 0, and -2 becomes
            // -1999.5, which truncates to -1999.
            if (speed < 1)
            {
                speed = (int)(speed * 1000 + 0.5);
            }

            return speed;
        }

        /// <summary>
        /// Returns 0 without running anything when the device lacks compute shader support.
        /// </summary>
        private int TestImageFishEye(params object[] args)
        {
            int speed = 0;
            if (SystemInfo.supportsComputeShaders)
            {
                int loopCount = 0;
                Stopwatch clock = new Stopwatch();
                ComputeShader shader = (ComputeShader)args[0];
                Texture texture = (Texture)args[1];
                Image.FishEyeEffect fishEye = new Image.FishEyeEffectCompute(shader, texture);
                clock.Start();
                // The do-while runs the effect at least once. The loop stops after 5000 ms or at
                // the first exception, keeping the count of runs completed so far.
                do
                {
                    try
                    {
                        fishEye.Run();
                        loopCount++;
                    }
                    catch(System.Exception ex)
                    {
                        // The error text reaches the console only while DebugLog is enabled.
                        DebugLog.logError(ex.ToString());
                        break;
                    }
                } while (clock.ElapsedMilliseconds < 5000);

                clock.Stop();
                // Runs per second, truncated: 120 runs in 5012 ms give 120 * 1000 / 5012 = 23.94,
                // which becomes 23.
                speed = (int)(loopCount * 1000.0 / clock.ElapsedMilliseconds);
            }
            return speed;
        }

        /// <summary>
        /// Same timing loop as TestImageFishEye, but driving a BlurEffectCompute.
        /// </summary>
        private int TestImageBlur(params object[] args)
        {
            int speed = 0;
            if (SystemInfo.supportsComputeShaders)
            {
                int loopCount = 0;
                Stopwatch clock = new Stopwatch();
                ComputeShader shader = (ComputeShader)args[0];
                Texture texture = (Texture)args[1];
                Image.BlurEffect blur = new Image.BlurEffectCompute(shader, texture);
                clock.Start();
                do
                {
                    try
                    {
                        blur.Run();
                        loopCount++;
                    }
                    catch(System.Exception ex)
                    {
                        DebugLog.logError(ex.ToString());
                        break;
                    }
                } while (clock.ElapsedMilliseconds < 5000);

                clock.Stop();
                speed = (int)(loopCount * 1000.0 / clock.ElapsedMilliseconds);
            }
            return speed;
        }
    }
}
