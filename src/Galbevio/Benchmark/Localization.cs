/*
 * Looks up display strings by id from JSON files under the streaming assets lang folder, through
 * one shared instance. The system language picks cn.json for Chinese or Simplified Chinese,
 * tw.json for Traditional Chinese, and en.json for every other language. If that file yields
 * nothing, English is tried, and an id that is still not found gives an empty string. The
 * ScoreItem and TestingItem overloads first map an enum value to one of the id constants below,
 * then look it up the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Galbevio.Benchmark
{
    public class Localization
    {
        /// <summary>
        /// SID_ ids name score categories and BID_ ids name single tests. Each must match a key in
        /// the language files, or its lookup returns an empty string.
        /// </summary>
        public const String ID_RAM = "SID_RAM";
        public const String ID_CPU_MATH = "SID_CPU_MATH";
        public const String ID_CPU_APP = "SID_CPU_APP";
        public const String ID_CPU_MULTI = "SID_CPU_MULTI";
        public const String ID_UX_SEC = "SID_UX_SEC";
        public const String ID_UX_DATA = "SID_UX_DATA";
        public const String ID_UX_GAME = "SID_UX_GAME";
        public const String ID_UX_IMG = "SID_UX_IMG";
        public const String ID_UX_IO = "SID_UX_IO";
        public const String ID_3D_GARDEN = "SID_3D_GARDEN";
        public const String ID_3D_MAROONED = "SID_3D_MAROONED";
        public const String ID_3D_COASTLINE = "SID_3D_COASTLINE";
        public const String ID_ALL = "SID_ALL";

        public const String ID_FFT = "BID_FFT";
        public const String ID_GEMM = "BID_GEMM";
        public const String ID_RAM_SPEED = "BID_RAM_Speed";
        public const String ID_MAP = "BID_MAP";
        public const String ID_2D_PHYSICS = "BID_2D_Physics";
        public const String ID_3D_PHYSICS = "BID_3D_Physics";
        public const String ID_CHESS = "BID_Chess";
        public const String ID_RAM_ACCESS = "BID_RAM_Access";
        public const String ID_HASH = "BID_HASH";
        public const String ID_PNG_DECODE = "BID_PNG_Decode";
        public const String ID_IMG_DECODE = "BID_IMG_Decode";
        public const String ID_IMG_BLUR = "BID_IMG_Blur";
        public const String ID_IMG_FISHEYE = "BID_IMG_Fisheye";
        public const String ID_MULTITHREAD = "BID_MultiThread";
        public const String ID_MULTITASK = "BID_MultiTask";
        public const String ID_RANDOM_IO = "BID_RandomIO";
        public const String ID_STORAGE = "BID_Storage";
        public const String ID_DATABASE = "BID_Database";
        public const String ID_XML = "BID_XML";
        public const String ID_JSON = "BID_Json";
        public const String ID_CHINESECHESS = "BID_ChineseChess";
        public const String ID_GOBANG = "BID_Gobang";
        public const String ID_SECURE_MESSAGE = "BID_Secure";

        private static volatile Localization _instance = null;
        private static System.Object _lock = new System.Object();

        /// <summary>
        /// Per-language tables. LoadResources returns an entry found here without reading a file.
        /// </summary>
        private Dictionary<SystemLanguage, Dictionary<String, String>> resources;

        private Localization()
        {
            resources = new Dictionary<SystemLanguage, Dictionary<String, String>>();
        }

        /// <summary>
        /// Returns null when the file cannot be read or is empty, which is GetStringImpl's cue to
        /// try English.
        /// </summary>
        private Dictionary<String, String> LoadResources(SystemLanguage language)
        {
            Dictionary<String, String> resource = null;
            if (!resources.TryGetValue(language, out resource))
            {
                // For Traditional Chinese this becomes Application.streamingAssetsPath +
                // "/lang/tw.json".
                String filePath = Application.streamingAssetsPath + "/lang/";
                switch (language)
                {
                    case SystemLanguage.ChineseSimplified:
                        filePath += "cn.json";
                        break;
                    case SystemLanguage.ChineseTraditional:
                        filePath += "tw.json";
                        break;
                    // Every other language, English included, reads en.json.
                    default:
                        filePath += "en.json";
                        break;
                }

                String jsonText = "";
                if (jsonText == "")
                {
                    // Any read failure, such as a missing file, leaves the text empty, so the
                    // method returns null instead of throwing.
                    try
                    {
                        jsonText = System.IO.File.ReadAllText(filePath);
                    }
                    catch
                    {
                        jsonText = "";
                    }
                }

                if (jsonText != "")
                {
                    // The top-level JSON value must be an object. Anything else fails this cast,
                    // and that exception is not caught here.
                    SimpleJson.JsonObject jsonObj = (SimpleJson.JsonObject)SimpleJson.SimpleJson.DeserializeObject(jsonText);
                    // Keys and values are pulled into two lists and paired by index, which relies
                    // on both enumerating the object's entries in the same order.
                    List<String> keys = jsonObj.Keys.ToList<String>();
                    List<object> objs = jsonObj.Values.ToList<object>();
                    resource = new Dictionary<String, String>();
                    for (int i = 0; i < keys.Count; i++)
                    {
                        // Values are stored as their ToString text, so a number is stored in its
                        // printed form.
                        resource.Add(keys[i], objs[i].ToString());
                    }
                }
            }

            return resource;
        }

        /// <summary>
        /// Resolves the system language on every call, then asks LoadResources for that language's
        /// table.
        /// </summary>
        private String GetStringImpl(String rId)
        {
            String str = "";

            SystemLanguage language;
            // Plain Chinese counts as Simplified; every other system language uses English.
            switch (Application.systemLanguage)
            {
                case SystemLanguage.Chinese:
                case SystemLanguage.ChineseSimplified:
                    language = SystemLanguage.ChineseSimplified;
                    break;
                case SystemLanguage.ChineseTraditional:
                    language = SystemLanguage.ChineseTraditional;
                    break;
                default:
                    language = SystemLanguage.English;
                    break;
            }

            Dictionary<String, String> resource = LoadResources(language);
            // If the language's file gave nothing, fall back to English. When English was the
            // language and it failed, this second load fails too and the result stays empty.
            if (resource == null) resource = LoadResources(SystemLanguage.English);

            if(resource != null)
            {
                String value = "";
                // An id with no entry leaves the empty string.
                if (resource.TryGetValue(rId, out value)) str = value;
            }

            return str;
        }

        /// <summary>
        /// Double-checked locking: the inner check under the lock keeps two racing callers from
        /// building two instances, and the volatile field lets other threads see the finished
        /// instance.
        /// </summary>
        public static Localization GetInstance()
        {
            if (_instance == null)
            {
                lock (_lock)
                {
                    if (_instance == null) _instance = new Localization();
                }
            }

            return _instance;
        }

        public static String GetString(String rId)
        {
            return GetInstance().GetStringImpl(rId);
        }

        /// <summary>
        /// ScoreItem values without a case here, such as SCORE_UX_UI, SCORE_3D_REFINERY and
        /// SCORE_3D_TERRACOTTA, get the default empty id.
        /// </summary>
        public static String GetString(BenchmarkTest.ScoreItem item)
        {
            String id;
            switch (item)
            {
                case BenchmarkTest.ScoreItem.SCORE_RAM: id = ID_RAM; break;
                case BenchmarkTest.ScoreItem.SCORE_CPU_MATH: id = ID_CPU_MATH; break;
                case BenchmarkTest.ScoreItem.SCORE_CPU_APP: id = ID_CPU_APP; break;
                case BenchmarkTest.ScoreItem.SCORE_CPU_MULTI: id = ID_CPU_MULTI; break;
                case BenchmarkTest.ScoreItem.SCORE_UX_SECURE: id = ID_UX_SEC; break;
                case BenchmarkTest.ScoreItem.SCORE_UX_DATA: id = ID_UX_DATA; break;
                case BenchmarkTest.ScoreItem.SCORE_UX_GAME: id = ID_UX_GAME; break;
                case BenchmarkTest.ScoreItem.SCORE_UX_IMG: id = ID_UX_IMG; break;
                case BenchmarkTest.ScoreItem.SCORE_UX_IO: id = ID_UX_IO; break;
                case BenchmarkTest.ScoreItem.SCORE_3D_GARDEN: id = ID_3D_GARDEN; break;
                case BenchmarkTest.ScoreItem.SCORE_3D_MAROONED: id = ID_3D_MAROONED; break;
                case BenchmarkTest.ScoreItem.SCORE_3D_COASTLINE: id = ID_3D_COASTLINE; break;
                case BenchmarkTest.ScoreItem.SCORE_TOTAL: id = ID_ALL; break;
                default: id = ""; break;
            }

            return GetString(id);
        }

        /// <summary>
        /// The 3D scene tests reuse the SID_3D score ids. Items without a case, e.g.
        /// TESTING_SEQUENCE_IO, the UI and ROM items and TESTING_TERRACOTTA, get the default empty
        /// id.
        /// </summary>
        public static String GetString(BenchmarkTest.TestingItem item)
        {
            String id;
            switch (item)
            {
                case BenchmarkTest.TestingItem.TESTING_RAM_SPEED: id = ID_RAM_SPEED; break;
                case BenchmarkTest.TestingItem.TESTING_RAM_ACCESS: id = ID_RAM_ACCESS; break;
                case BenchmarkTest.TestingItem.TESTING_FFT: id = ID_FFT; break;
                case BenchmarkTest.TestingItem.TESTING_GEMM: id = ID_GEMM; break;
                case BenchmarkTest.TestingItem.TESTING_MAP: id = ID_MAP; break;
                case BenchmarkTest.TestingItem.TESTING_HASH: id = ID_HASH; break;
                case BenchmarkTest.TestingItem.TESTING_PNG_DECODE: id = ID_PNG_DECODE; break;
                case BenchmarkTest.TestingItem.TESTING_PHYSICS_2D: id = ID_2D_PHYSICS; break;
                case BenchmarkTest.TestingItem.TESTING_PHYSICS_3D: id = ID_3D_PHYSICS; break;
                case BenchmarkTest.TestingItem.TESTING_MULTITHREAD: id = ID_MULTITHREAD; break;
                case BenchmarkTest.TestingItem.TESTING_MULTITASK: id = ID_MULTITASK; break;
                case BenchmarkTest.TestingItem.TESTING_STORAGE: id = ID_STORAGE; break;
                case BenchmarkTest.TestingItem.TESTING_DATABASE: id = ID_DATABASE; break;
                case BenchmarkTest.TestingItem.TESTING_XML: id = ID_XML; break;
                case BenchmarkTest.TestingItem.TESTING_JSON: id = ID_JSON; break;
                case BenchmarkTest.TestingItem.TESTING_SECURE: id = ID_SECURE_MESSAGE; break;
                case BenchmarkTest.TestingItem.TESTING_CHINESE_CHESS: id = ID_CHINESECHESS; break;
                case BenchmarkTest.TestingItem.TESTING_CHESS: id = ID_CHESS; break;
                case BenchmarkTest.TestingItem.TESTING_GOBANG: id = ID_GOBANG; break;
                case BenchmarkTest.TestingItem.TESTING_IMG_DECODE: id = ID_IMG_DECODE; break;
                case BenchmarkTest.TestingItem.TESTING_IMG_FISHEYE: id = ID_IMG_FISHEYE; break;
                case BenchmarkTest.TestingItem.TESTING_IMG_BLUR: id = ID_IMG_BLUR; break;
                case BenchmarkTest.TestingItem.TESTING_GARDEN: id = ID_3D_GARDEN; break;
                case BenchmarkTest.TestingItem.TESTING_MAROONED: id = ID_3D_MAROONED; break;
                case BenchmarkTest.TestingItem.TESTING_COASTLINE: id = ID_3D_COASTLINE; break;
                case BenchmarkTest.TestingItem.TESTING_RANDOM_IO: id = ID_RANDOM_IO; break;
                default: id = ""; break;
            }

            return GetString(id);
        }
    }
}
