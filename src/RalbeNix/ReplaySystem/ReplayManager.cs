/*
 * Record takes each boat under Players that has a sync message. It stores the rigidbody's pose and
 * velocities, plus the rudder, canard, accelerations and time from that message, stamped with
 * seconds since StartRecording. StopRecording writes the event count and then each event, and Load
 * reads the same layout back. Play clones one boat per recorded netId, and Update hands each event
 * to its clone's Hydroplane.SyncClient once the playback clock reaches the event's time, then
 * destroys the clones after the last event. Update records only while no replay is playing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RalbeNix.Messages;
using RalbeNix.ReplaySystem.Events;
using UnityEngine;
using UnityEngine.Networking;

namespace RalbeNix.ReplaySystem {
    /// <summary>
    /// Records the boats under "Players" every 0.1 s into a replay file, and plays a saved replay
    /// back through the boats' own sync path; the boats played back are this object's children.
    /// </summary>
    public class ReplayManager : MonoBehaviour {
        /// <summary>
        /// Set in Awake. With several managers, the one that wakes last is the one reached through
        /// this field.
        /// </summary>
        public static ReplayManager instance;

        /// <summary>
        /// Seconds between snapshots. At 0.1, each boat adds about ten events per second.
        /// </summary>
        public float recordInterval = 0.1f;

        /// <summary>
        /// The replay being recorded; null when none.
        /// </summary>
        public List<ReplayBoatEvent> CurrentReplay { get; private set; }
        public bool IsRecording { get { return CurrentReplay != null; } }
        public bool IsPlaying { get; private set; }

        private float recordStart;
        private float lastRecord;

        private List<ReplayBoatEvent> playback;
        private int nextEvent;
        private float playStart;
        private Dictionary<uint, GameObject> replayBoats = new Dictionary<uint, GameObject>();

        void Awake() {
            instance = this;
        }

        public void StartRecording() {
            CurrentReplay = new List<ReplayBoatEvent>();
            recordStart = Time.time;
            // Negative infinity makes the first Update after starting record at once.
            lastRecord = float.NegativeInfinity;
        }

        /// <summary>
        /// Saves the replay as the prefix followed by the date and time, and ends the recording.
        /// </summary>
        public string StopRecording(string prefix) {
            string directory = Path.Combine(Application.persistentDataPath, "Replays");
            Directory.CreateDirectory(directory);
            string path = Path.Combine(directory, prefix + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff") + ".replay");

            NetworkWriter writer = new NetworkWriter();
            writer.Write(CurrentReplay.Count);
            foreach (ReplayBoatEvent e in CurrentReplay) {
                e.Serialize(writer);
            }
            File.WriteAllBytes(path, writer.ToArray());

            CurrentReplay = null;
            return path;
        }

        public static List<ReplayBoatEvent> Load(string path) {
            NetworkReader reader = new NetworkReader(File.ReadAllBytes(path));
            List<ReplayBoatEvent> events = new List<ReplayBoatEvent>();
            // The leading int is the event count. A count of zero or less gives an empty list.
            for (int count = reader.ReadInt32(); count > 0; count--) {
                ReplayBoatEvent e = new ReplayBoatEvent();
                e.Deserialize(reader);
                events.Add(e);
            }
            return events;
        }

        /// <summary>
        /// Clones the player prefab once per recorded boat and feeds each its events at their
        /// recorded times.
        /// </summary>
        public void Play(string path) {
            playback = Load(path);
            nextEvent = 0;
            playStart = Time.time;
            foreach (ReplayBoatEvent e in playback) {
                // One clone per distinct netId, placed at the pose of that boat's first event and
                // parented under this object.
                if (!replayBoats.ContainsKey(e.netId)) {
                    replayBoats[e.netId] = (GameObject)Instantiate(NetworkManager.singleton.playerPrefab, e.position, e.rotation, transform);
                }
            }
            IsPlaying = true;
        }

        void Update() {
            if (IsPlaying) {
                // Hands over every event whose time has passed, so a long frame catches up. This
                // relies on events being stored in time order, which is how Record adds them.
                while (nextEvent < playback.Count && playback[nextEvent].replayTime <= Time.time - playStart) {
                    ReplayBoatEvent e = playback[nextEvent++];
                    replayBoats[e.netId].GetComponent<Hydroplane>().SyncClient(new RalbeNixMessage(e));
                }
                // An empty replay ends on the first Update.
                if (nextEvent >= playback.Count) {
                    foreach (GameObject boat in replayBoats.Values) {
                        Destroy(boat);
                    }
                    replayBoats.Clear();
                    IsPlaying = false;
                }
            }
            else if (IsRecording && Time.time - lastRecord >= recordInterval) {
                lastRecord = Time.time;
                Record();
            }
        }

        private void Record() {
            // Looked up by name each time, so recording silently skips until a Players object
            // exists.
            GameObject players = GameObject.Find("Players");
            if (players == null) {
                return;
            }
            for (int i = 0; i < players.transform.childCount; i++) {
                Hydroplane boat = players.transform.GetChild(i).GetComponent<Hydroplane>();
                // Boats that have not yet had a sync message are skipped.
                if (boat == null || boat.syncMessage == null) {
                    continue;
                }
                Rigidbody rb = boat.GetComponent<Rigidbody>();
                RalbeNixMessage state = boat.syncMessage;
                CurrentReplay.Add(new ReplayBoatEvent {
                    replayTime = Time.time - recordStart,
                    netId = boat.netId.Value,
                    throttle = boat.engine.throttle,
                    rudder = state.rudder,
                    canard = state.canard,
                    position = rb.position,
                    rotation = rb.rotation,
                    velocity = rb.velocity,
                    acceleration = state.acceleration,
                    angularVelocity = rb.angularVelocity,
                    angularAcceleration = state.angularAcceleration,
                    time = state.time
                });
            }
        }
    }
}
