using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    /// <summary>
    /// The host's part of the player: registers the scene builders, loads the scene named by the
    /// argument (Welcome by default) and runs frames until Application.Quit. Standard input stands in
    /// for the mouse and keyboard, one line a frame once a scene is up: a key name (Escape) presses
    /// that key for a frame; any other line, "Method [argument]", is sent to the scene's objects.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            bool autorun = args.Contains("--autorun");
            string first = args.FirstOrDefault(a => !a.StartsWith("--")) ?? "Welcome";
            Scenes.Register(autorun);
            if (SceneManager.LoadSceneAsync(first) == null)
            {
                Console.Error.WriteLine("no scene named " + first);
                return 1;
            }

            BlockingCollection<string> lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Add(line);
            }) { IsBackground = true }.Start();

            Engine.Run(() =>
            {
                if (SceneManager.GetActiveScene().name != null && lines.TryTake(out string line)) Input(line);
            });
            return 0;
        }

        public static void Input(string line)
        {
            string[] parts = line.Trim().Split(' ', 2);
            if (parts[0] == "") return;
            if (Enum.TryParse(parts[0], out KeyCode key))
            {
                Engine.Press(key);
                return;
            }
            foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
                t.gameObject.SendMessage(parts[0], parts.Length > 1 ? parts[1] : null, SendMessageOptions.DontRequireReceiver);
        }
    }
}
