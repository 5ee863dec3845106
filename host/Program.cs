// The start: builds the race scene, starts a host and runs the engine's loop, with standard input as
// the keyboard, mouse and screen. Arguments: [driver name] [team] [admin password].
using System;
using System.Globalization;
using System.IO;
using RalbeNix;
using RalbeNix.ReplaySystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;

namespace Host {
    /// <summary>
    /// Runs the race headless, driven by text commands on standard input. Main hosts a game through
    /// StartGame, steps the engine once, then sends each input line to Command until input ends or
    /// a line starts with "quit". Command feeds key, axis, button and mouse input to the engine's
    /// input state, advances the engine, lists the cameras and HUD texts, plays a replay or clicks
    /// a named button.
    /// </summary>
    public static class Program {
        /// <summary>
        /// What the main menu does: loads the race scene with the chosen driver and team, and hosts.
        /// </summary>
        public static void StartGame(string driverName, string teamName, string adminPassword) {
            Runner.Reset();
            RaceScene.Register();
            SceneManager.LoadScene("Race");
            TeamSelector.instance.driverName = driverName;
            // FindIndex returns -1 when no team has that name, and Math.Max turns that into team
            // 0. For example, an unknown name such as "Default" selects the first team.
            TeamSelector.instance.selectedTeam = Math.Max(0, TeamSelector.instance.teams.FindIndex(t => t.name == teamName));
            GameManager.instance.adminPassword = adminPassword;
            GameManager.instance.StartHost();
        }

        public static int Main(string[] args) {
            StartGame(args.Length > 0 ? args[0] : "Driver", args.Length > 1 ? args[1] : "Default", args.Length > 2 ? args[2] : "");
            // The first frame, which the engine runs at once: the host's own boat and the view are there.
            Runner.Step();
            string line;
            while ((line = Console.ReadLine()) != null) {
                // Removing empty entries keeps runs of spaces from producing empty words.
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                if (words[0] == "quit") break;
                // The caught exceptions cover the usual bad input: too few words, an unknown key
                // name, a malformed number, an unknown command and replay file errors. Any other
                // exception ends the program.
                try {
                    Command(words);
                } catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is IOException) {
                    Console.WriteLine("? " + line);
                }
            }
            return 0;
        }

        /// <summary>
        /// The invariant culture makes "0.5" parse the same way on any machine locale.
        /// </summary>
        static float Number(string word) { return float.Parse(word, CultureInfo.InvariantCulture); }

        static KeyCode Key(string word) { return (KeyCode)Enum.Parse(typeof(KeyCode), word); }

        public static void Command(string[] words) {
            switch (words[0]) {
                case "key": Input.Press(Key(words[1])); break;
                case "hold": Input.Hold(Key(words[1])); break;
                case "release": Input.Release(Key(words[1])); break;
                case "axis": CrossPlatformInputManager.SetAxis(words[1], Number(words[2])); break;
                // Only "1" presses the button; any other value releases it.
                case "button": CrossPlatformInputManager.SetButton(words[1], words[2] == "1"); break;
                case "mouse": Input.mousePosition = new Vector3(Number(words[1]), Number(words[2]), 0); break;
                case "run": Runner.Run(Number(words[1])); break;
                case "screen":
                    foreach (Camera camera in Camera.allCameras) Console.WriteLine("Camera: " + PathOf(camera.transform));
                    // Starting with an empty prefix gives paths that begin at the HUD root's own
                    // name.
                    Print(RaceScene.hud.transform, "");
                    break;
                case "replay": ReplayManager.instance.Play(Path.Combine(Application.persistentDataPath, "Replays", words[1])); break;
                case "click":
                    GameObject target = GameObject.Find(words[1]);
                    Button button = target == null ? null : target.GetComponent<Button>();
                    // Nothing is clicked when no object has that name, when it has no Button or
                    // when the button is not interactable.
                    if (button == null || !button.interactable) Console.WriteLine("no button " + words[1]);
                    else button.onClick.Invoke();
                    break;
                default: throw new FormatException();
            }
        }

        /// <summary>
        /// Builds the path recursively from the root down, for example "Canvas/Clock/MinSec".
        /// </summary>
        static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }

        /// <summary>
        /// Each active text under t, by its path.
        /// </summary>
        static void Print(Transform t, string path) {
            // An inactive object stops the walk, so its children are skipped even when they are
            // active themselves.
            if (!t || !t.gameObject.activeSelf) return;
            path += t.name;
            Text text = t.GetComponent<Text>();
            if (text != null && text.enabled) Console.WriteLine(path + ": " + text.text);
            for (int i = 0; i < t.childCount; i++) Print(t.GetChild(i), path + "/");
        }
    }
}
