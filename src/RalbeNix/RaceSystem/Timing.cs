using UnityEngine;
using UnityEngine.Networking;

namespace RalbeNix.RaceSystem {
    /// <summary>
    /// Lap timer on each boat: a crossing of the start/finish sector starts a new lap, which the
    /// server reports to RaceManager; each step it sets the driver's distance along the course.
    /// </summary>
    public class Timing : NetworkBehaviour {
        public string currentText;
        public string lastText;
        public string bestText;

        private float lapStart;
        private bool onLap = false;
        private Player player;

        void Start() {
            player = GetComponent<Player>();
        }

        /// <summary>
        /// Null for a boat that is not on the network, such as a replay boat, or before its driver
        /// is known.
        /// </summary>
        private Driver GetDriver() {
            Driver driver = null;
            if (isServer || isClient) {
                RaceManager.instance.drivers.TryGetValue(player.connectionId, out driver);
            }
            return driver;
        }

        void FixedUpdate() {
            Driver driver = GetDriver();
            if (driver == null) {
                return;
            }

            if (onLap) {
                currentText = RaceManager.FormatLapTime(RaceManager.instance.time - lapStart);
            }
            lastText = RaceManager.FormatLapTime(driver.lastLapTime);
            bestText = RaceManager.FormatLapTime(driver.bestLapTime);

            // The distance of the nearest checkpoint stands for the distance along the lap.
            float nearest = Mathf.Infinity;
            if (CourseSettings.instance != null) {
                foreach (Checkpoint cp in CourseSettings.instance.checkpoints) {
                    float d = Vector3.Distance(cp.center, transform.position);
                    if (d < nearest) {
                        nearest = d;
                        driver.lapDistance = cp.distance;
                    }
                }
            }
        }

        void OnTriggerEnter(Collider other) {
            Sector sector = other.GetComponent<Sector>();
            if (sector == null || !sector.isStartFinish || RaceManager.instance.freezeLaps) {
                return;
            }

            // The first crossing starts the first lap, so it has no lap time.
            float lapTime = onLap ? RaceManager.instance.time - lapStart : 0f;
            lapStart = RaceManager.instance.time;
            onLap = true;

            Driver driver = GetDriver();
            if (isServer && driver != null) {
                RaceManager.instance.UpdateTiming(connectionToClient, driver.lap + 1, lapTime);
            }
        }
    }
}
