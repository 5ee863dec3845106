using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace RalbeNix.RaceSystem {
    /// <summary>
    /// Lap timer on each boat: a crossing of the start/finish sector after the other sectors in
    /// their index order starts a new lap, which the server reports to RaceManager; each step it
    /// sets the driver's distance along the course.
    /// </summary>
    public class Timing : NetworkBehaviour {
        public string currentText;
        public string lastText;
        public string bestText;

        private float lapStart;
        private bool onLap = false;
        private Player player;
        // The indexes of the sectors other than the start/finish, in order, and how many of them
        // were crossed in that order since the line.
        private List<int> sectors;
        private int sectorsCrossed;

        void Start() {
            player = GetComponent<Player>();
            sectors = FindObjectsOfType<Sector>().Where(s => !s.isStartFinish).Select(s => s.index).OrderBy(i => i).ToList();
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

            // The distance along the gate centres to the point nearest the boat on the nearest leg,
            // the last leg leading back to the line, so it grows all the way round the lap.
            float nearest = Mathf.Infinity;
            if (CourseSettings.instance != null) {
                List<Checkpoint> cps = CourseSettings.instance.checkpoints;
                for (int i = 0; i < cps.Count; i++) {
                    Vector3 leg = cps[(i + 1) % cps.Count].center - cps[i].center;
                    float t = Mathf.Clamp01(Vector3.Dot(transform.position - cps[i].center, leg) / leg.sqrMagnitude);
                    float d = Vector3.Distance(cps[i].center + leg * t, transform.position);
                    if (d < nearest) {
                        nearest = d;
                        driver.lapDistance = cps[i].distance + leg.magnitude * t;
                    }
                }
            }
        }

        void OnTriggerEnter(Collider other) {
            Sector sector = other.GetComponent<Sector>();
            if (sector == null || RaceManager.instance.freezeLaps) {
                return;
            }
            if (!sector.isStartFinish) {
                if (sectorsCrossed < sectors.Count && sector.index == sectors[sectorsCrossed]) {
                    sectorsCrossed++;
                }
                return;
            }
            if (onLap && sectorsCrossed < sectors.Count) {
                return;
            }
            sectorsCrossed = 0;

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
