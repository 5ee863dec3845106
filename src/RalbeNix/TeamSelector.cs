using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace RalbeNix {
    /// <summary>
    /// The teams are the folders of the Teams folder beside the program; the menu fills the driver's
    /// name and the chosen team.
    /// </summary>
    public class TeamSelector : MonoBehaviour {
        public static TeamSelector instance;

        public string driverName = "Driver";
        public int selectedTeam = 0;
        public List<Team> teams = new List<Team>();

        /// <summary>
        /// One texture load per livery file, shared by every boat of that team.
        /// </summary>
        private static Dictionary<string, AsyncTexture> liveries = new Dictionary<string, AsyncTexture>();
        private static Dictionary<string, MonoBehaviour> loaders = new Dictionary<string, MonoBehaviour>();

        void Awake() {
            instance = this;
            teams.Clear();
            List<string> directories = new List<string>(Directory.GetDirectories(Path.Combine(Application.dataPath, "Teams")));
            directories.Sort();
            foreach (string directory in directories) {
                teams.Add(new Team { name = Path.GetFileName(directory), directory = "Teams/" + Path.GetFileName(directory) });
            }
        }

        public Team GetSelectedTeam() {
            return teams[selectedTeam];
        }

        public string GetDriverName() {
            return driverName;
        }

        /// <summary>
        /// Paints the boat in the livery of the team in that directory under the data folder; owner
        /// runs the load.
        /// </summary>
        public static void SelectTeam(MonoBehaviour owner, string teamDirectory, GameObject boat) {
            string[] files = Directory.GetFiles(Path.Combine(Application.dataPath, teamDirectory), "*.dds");
            if (files.Length == 0) {
                return;
            }

            // A load whose owner is gone can't run its coroutine, so the new owner takes it over.
            if (!liveries.ContainsKey(files[0]) || !loaders[files[0]]) {
                liveries[files[0]] = new AsyncTexture(owner, files[0]);
                loaders[files[0]] = owner;
            }
            liveries[files[0]].getTexture(texture => {
                foreach (Renderer renderer in boat.GetComponentsInChildren<Renderer>()) {
                    renderer.material.mainTexture = texture;
                }
            });
        }
    }
}
