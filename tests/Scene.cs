/*
 * Helpers that start a hosted game and then inspect or drive it from tests by reading HUD text,
 * finding boats, running console commands, pressing keys and adding further client connections.
 * Start must come first, and parallel test runs are disabled for the assembly.
 */
using Host;
using RalbeNix.Messages;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests {
    /// <summary>
    /// Starts the game as host/ does and reads it back.
    /// </summary>
    static class Scene {
        public static void Start(string adminPassword = "secret") {
            // Inputs are reset so a new game does not begin with axes or buttons left set.
            foreach (string axis in new[] { "Throttle", "Rudder", "Canard" }) CrossPlatformInputManager.SetAxis(axis, 0);
            foreach (string button in new[] { "LookLeft", "LookRight" }) CrossPlatformInputManager.SetButton(button, false);
            Program.StartGame("Tester", "Default", adminPassword);
            // Runs the game briefly so startup happens before the caller inspects it.
            Runner.Run(0.1f);
        }

        /// <summary>
        /// A missing child or Text component throws rather than returning null.
        /// </summary>
        public static string Text(string path) { return RaceScene.hud.transform.Find(path).GetComponent<Text>().text; }

        public static GameObject Boat(string name) {
            Transform boat = GameObject.Find("Players").transform.Find(name);
            // A missing boat gives null, but a missing Players object throws.
            return boat == null ? null : boat.gameObject;
        }

        public static void Console(params string[] words) { Program.Command(words); }

        public static void Press(KeyCode key) {
            Input.Press(key);
            Runner.Step();
        }

        /// <summary>
        /// A further client in this process: another player's connection.
        /// </summary>
        public static NetworkClient Join(string driverName) {
            NetworkClient client = new NetworkClient();
            // Port 7777 must match where the hosted game listens.
            client.Connect("localhost", 7777);
            client.Send(RalbeNixMessageType.PlayerSync, new PlayerMessage { driverName = driverName, team = "Default" });
            ClientScene.AddPlayer(client.connection, 0);
            Runner.Run(0.1f);
            return client;
        }
    }
}
