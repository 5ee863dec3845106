/*
 * Runs race sessions for both the server and the clients: it keeps a shared session clock, a
 * roster of drivers keyed by connection id, driver rankings and replay recording. On the server,
 * each new connection gets the current session and a coroutine that sends the server clock every
 * five seconds. Player sync messages are relayed to everyone and stored as drivers. Clients build
 * drivers with results rows, set their clock from the server timestamp plus half the round trip,
 * and apply session changes and status updates. A session change goes from a client to the server,
 * is accepted only from an admin connection, and is then sent back to all clients, which reset
 * their drivers and restart replay recording.
 */
using UnityEngine;
using UnityEngine.Networking;
using RalbeNix.Messages;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

namespace RalbeNix.RaceSystem {
    /// <summary>
    /// GameManager.instance must already be assigned when Awake runs, because Awake subscribes to
    /// its events straight away.
    /// </summary>
    public class RaceManager : MonoBehaviour {
        /// <summary>
        /// Set in Awake, so the most recently awakened instance wins.
        /// </summary>
        public static RaceManager instance;
        /// <summary>
        /// Parent object for the client-side results rows; client drivers are built under it, and
        /// OnClientDisconnect destroys its children.
        /// </summary>
        public GameObject uiResults;

        /// <summary>
        /// Seconds left in the session, recomputed every Update from Rules and _time; during a race
        /// it is the start countdown and stays at 0 after it runs out.
        /// </summary>
        public double sessionTime = 0;
        public SessionTypes currentSession = SessionTypes.Practice;
        public SessionStates sessionStatus = SessionStates.Milling;
        /// <summary>
        /// The leader's lap; the server sets it in FixedUpdate and mirrors it to clients through
        /// SessionUpdate messages.
        /// </summary>
        public int lapsComplete = 0;
        /// <summary>
        /// Refreshed every FixedUpdate for race and qualifying; during practice it keeps whatever
        /// value it last had.
        /// </summary>
        public int sessionLaps;
        /// <summary>
        /// True only while a race's start countdown is still running.
        /// </summary>
        public bool freezeLaps = false;
        public Driver localDriver;
        /// <summary>
        /// Keyed by connection id; on a host the server and client handlers read and write this
        /// same dictionary.
        /// </summary>
        public Dictionary<int, Driver> drivers = new Dictionary<int, Driver>();

        /// <summary>
        /// Seconds since the session began: Update advances it, the server resets it on a session
        /// change, and clients overwrite it on each time sync.
        /// </summary>
        private float _time = 0f;
        // The session the replay being recorded belongs to; on a host the server side has already
        // moved currentSession on when the client side saves it.
        private SessionTypes recordedSession;
        /// <summary>
        /// Stays true until a time sync arrives; each session change received sets it back to true.
        /// </summary>
        public bool isSynchronizing = true;

        public float time {
            get {
                return _time;
            }
        }

        void Awake() {
            instance = this;

            UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnLevelFinishedLoading;
		    GameManager.instance.startServer += StartServer;
		    GameManager.instance.stopServer += StopServer;
		    GameManager.instance.startClient += StartClient;
		    GameManager.instance.stopClient += StopClient;
		    

            GameManager.instance.serverConnect += OnServerConnect;
            GameManager.instance.serverDisconnect += OnServerDisconnect;

            GameManager.instance.clientConnect += OnClientConnect;
            GameManager.instance.clientDisconnect += OnClientDisconnect;
        }

        void Start() {
        }

        void FixedUpdate() {

            UpdateDriverOnCourse();

            // Sorts a copy, so the order of the dictionary itself is left alone.
            List<Driver> ranking = drivers.Values.ToList<Driver>();

            if (currentSession == SessionTypes.Race) {
                sessionLaps = Rules.instance.raceLength;
                // Order: finished drivers by total time, then unfinished drivers; among drivers
                // still on lap 0, those on course come first; otherwise the higher lap wins, and
                // on equal laps the larger lapDistance wins.
                ranking.Sort(delegate(Driver d1, Driver d2) {

                    // If both drivers are finished compare by total time.
                    if (d1.isFinished && d2.isFinished) {
                        return d1.totalTime.CompareTo(d2.totalTime);
                    }
                    // If one driver is finished let it be the first one.
                    else if (d1.isFinished != d2.isFinished) {
                        // bool.CompareTo orders false before true, so swapping the operands puts
                        // the finished driver first: with d1 finished and d2 not, it returns -1.
                        return d2.isFinished.CompareTo(d1.isFinished);
                    }
                    // If both drivers are not moving forward for some reason,
                    // who's on the track is taking higher position.
                    else if (d1.lap == 0 && d2.lap == 0 && d1.isOnCourse != d2.isOnCourse) {
                        return d2.isOnCourse.CompareTo(d1.isOnCourse);
                    }
                    // If both drivers are on the same lap, the one who's 
                    // closer to the finish wins.
                    else if (d1.lap == d2.lap) {
                        return d2.lapDistance.CompareTo(d1.lapDistance);
                    }

                    // Driver who's on a higher lap wins.
					return d2.lap.CompareTo(d1.lap);
                });

                // Update session Milling/Running/Finished.
                if (GameManager.instance.isServer) {
                    // When the leader reaches a new lap, publish that lap count and keep the
                    // current status.
                    if (ranking.Count > 0 && lapsComplete != ranking[0].lap) {
                        UpdateSession(sessionStatus, ranking[0].lap);
                    }
                    // Runs every fixed step but sends only on a change. Example with
                    // raceStartClock 300 and raceLength 3: while time remains the status is
                    // Milling; at 0 with lapsComplete 1 it is Running; once the leader reaches lap
                    // 3 it is Finished.
                    if (sessionTime <= 0 && lapsComplete < sessionLaps) {
                        UpdateSession(SessionStates.Running, lapsComplete);
                    }
                    else if (sessionTime <= 0 && lapsComplete >= sessionLaps) {
                        UpdateSession(SessionStates.Finished, lapsComplete);
                    }
                    else {
                        UpdateSession(SessionStates.Milling, lapsComplete);
                    }
                }
            }
            else {
                if (currentSession == SessionTypes.Qualifying) {
                    sessionLaps = Rules.instance.qualifyingLength;
                }
                // A bestLapTime of 0 means no lap has been set yet and becomes float.MaxValue, so
                // those drivers sort last. OrderBy is stable, so ties keep their relative order.
                ranking = ranking.OrderBy(d => (d.bestLapTime == 0 ? float.MaxValue : d.bestLapTime)).ToList();
            }

            for (int i = 0; i < ranking.Count; i ++) {
                // Positions are 1-based.
                ranking[i].UpdatePosition(i + 1);
            }
        }

        /// <summary>
        /// On the server only, a driver counts as on course when its connection's first player
        /// controller has a live game object. Only changes of state send a TimingUpdate; null
        /// connection slots and ids without a driver are skipped.
        /// </summary>
        void UpdateDriverOnCourse() {
            if (GameManager.instance.isServer) {
                foreach (NetworkConnection conn in NetworkServer.connections) {
                    if (conn != null) {
                        if (conn.playerControllers.Count > 0 && conn.playerControllers[0] != null && conn.playerControllers[0].gameObject != null) {
                            if (drivers.ContainsKey(conn.connectionId) && !drivers[conn.connectionId].isOnCourse) {
                                drivers[conn.connectionId].isOnCourse = true;
                                UpdateTiming(conn);
                            }
                        }
                        else {
                            if (drivers.ContainsKey(conn.connectionId) && drivers[conn.connectionId].isOnCourse) {
                                drivers[conn.connectionId].isOnCourse = false;
                                UpdateTiming(conn);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes exactly the handlers added in Awake, so GameManager.instance must still exist
        /// when this runs.
        /// </summary>
        void OnDestroy() {
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnLevelFinishedLoading;
		    GameManager.instance.startServer -= StartServer;
		    GameManager.instance.stopServer -= StopServer;
		    GameManager.instance.startClient -= StartClient;
		    GameManager.instance.stopClient -= StopClient;
		    

            GameManager.instance.serverConnect -= OnServerConnect;
            GameManager.instance.serverDisconnect -= OnServerDisconnect;

            GameManager.instance.clientConnect -= OnClientConnect;
            GameManager.instance.clientDisconnect -= OnClientDisconnect;
        }

        public void StartServer() {
            // These handlers receive the PlayerSync and SessionChange messages that clients send
            // from OnClientConnect and ChangeSession.
            NetworkServer.RegisterHandler(RalbeNixMessageType.PlayerSync, OnServerReceivedPlayerSync);
            NetworkServer.RegisterHandler(RalbeNixMessageType.SessionChange, OnServerReceiveSessionChange);
        }

        public void StopServer() {
            NetworkServer.UnregisterHandler(RalbeNixMessageType.PlayerSync);
            // Replaces the dictionary instead of clearing it, then stops each per-connection clock
            // coroutine.
            drivers = new Dictionary<int, Driver>();
            foreach(Coroutine timeSync in playerTimeSyncs.Values) {
                StopCoroutine(timeSync);
            }
        }

        public void StartClient(NetworkClient client) {
            client.RegisterHandler(RalbeNixMessageType.ServerTimeSync, OnClientReceiveTimeSync);
            client.RegisterHandler(RalbeNixMessageType.PlayerSync, OnClientReceivePlayerSync);
            client.RegisterHandler(RalbeNixMessageType.TimingSync, OnClientReceiveTimingSync);
            client.RegisterHandler(RalbeNixMessageType.TimingUpdate, OnClientReceiveTimingUpdate);
            client.RegisterHandler(RalbeNixMessageType.SessionChange, OnClientReceiveSessionChange);
            client.RegisterHandler(RalbeNixMessageType.SessionUpdate, OnClientReceiveSessionUpdate);
        }

        public void StopClient() {
        }

        /// <summary>
        /// Maps a connection id to its running SynchronizeTime coroutine; entries are added in
        /// OnServerConnect and removed on disconnect.
        /// </summary>
        private Dictionary<int, Coroutine> playerTimeSyncs = new Dictionary<int, Coroutine>();

        void OnServerConnect(NetworkConnection conn) {
            SessionChange msg = new SessionChange {
                session = currentSession
            };
            // Sends the current session so that the new client resets its drivers and begins
            // recording.
            conn.Send(RalbeNixMessageType.SessionChange, msg);

            // Assigning by index replaces any earlier entry stored under a reused id.
            playerTimeSyncs[conn.connectionId] = StartCoroutine(SynchronizeTime(conn));
        }

        void OnServerDisconnect(NetworkConnection conn) {
            StopCoroutine(playerTimeSyncs[conn.connectionId]);
            playerTimeSyncs.Remove(conn.connectionId);
            // On a host the client side shares this dictionary; its removal handler takes the
            // driver out with its results row.
            if (!GameManager.instance.isClient) {
                drivers.Remove(conn.connectionId);
            }

            // The removal notice goes to every remaining connection, so each client destroys that
            // driver's results row.
            PlayerMessage playerMessage = new PlayerMessage {
                connectionId = conn.connectionId,
                removed = true
            };
            foreach (var connection in NetworkServer.connections) {
                if (connection != null) {
                    connection.Send(RalbeNixMessageType.PlayerSync, playerMessage);
                }
            }
        }

        /// <summary>
        /// The server ignores the connectionId sent here and uses the connection's own id instead.
        /// </summary>
        void OnClientConnect(NetworkConnection conn) {
            PlayerMessage playerMessage = new PlayerMessage {
                connectionId = conn.connectionId,
                driverName = TeamSelector.instance.GetDriverName(),
                team = TeamSelector.instance.GetSelectedTeam().name
            };
            conn.Send(RalbeNixMessageType.PlayerSync, playerMessage);
        }

        void OnClientDisconnect(NetworkConnection conn) {
            // Only the results rows are destroyed; the drivers dictionary keeps its entries.
            for (int i = 0; i < uiResults.transform.childCount; i ++) {
                Destroy(uiResults.transform.GetChild(i).gameObject);
            }
        }

        void OnServerReceivedPlayerSync(NetworkMessage netMsg) {
            var readMsg = netMsg.ReadMessage<PlayerMessage>();
            readMsg.connectionId = netMsg.conn.connectionId;

            // Broadcast new player.
            foreach (var connection in NetworkServer.connections) {
                if (connection != null) {
                    // isLocalPlayer is true only in the copy that goes back to the sender, which
                    // lets each client pick out its own driver.
                    if (connection.connectionId == netMsg.conn.connectionId) {
                        readMsg.isLocalPlayer = true;
                    }
                    else {
                        readMsg.isLocalPlayer = false;
                    }

                    connection.Send(RalbeNixMessageType.PlayerSync, readMsg);
                }
            }

            // Synchronize current players with the new one.
            foreach(Driver driver in drivers.Values) {
                // Player data goes before timing for each existing driver, because the client's
                // timing handler looks the driver up by id. The newcomer is stored only after this
                // loop, so it is not sent to itself twice.
                netMsg.conn.Send(RalbeNixMessageType.PlayerSync, driver.ToPlayerMessage());
                netMsg.conn.Send(RalbeNixMessageType.TimingSync, driver.ToTimingMessage());
            }

            // Save player.
            drivers[readMsg.connectionId] = new Driver(readMsg);
        }

        void OnClientReceivePlayerSync(NetworkMessage netMsg) {
            var readMsg = netMsg.ReadMessage<PlayerMessage>();

            if (!readMsg.removed) {
                // A repeated message for the same id replaces the driver. On a host, this also
                // replaces the server-side entry in the shared dictionary.
                drivers[readMsg.connectionId] = new Driver(uiResults, readMsg);
                if (readMsg.isLocalPlayer) {
                    localDriver = drivers[readMsg.connectionId];
                }
            }
            else {
                // A removal for an id that is not present is ignored.
                if (drivers.ContainsKey(readMsg.connectionId)) {
                    drivers[readMsg.connectionId].Destroy();
                    drivers.Remove(readMsg.connectionId);
                }
            }
        }

        void OnClientReceiveTimingSync(NetworkMessage netMsg) {
            TimingMessage timingMessage = netMsg.ReadMessage<TimingMessage>();
            // Replaces that driver's whole list of lap times; it depends on the PlayerSync for the
            // same id having arrived first.
            drivers[timingMessage.connectionId].UpdateTiming(timingMessage.lapTimes);
        }

        void OnClientReceiveTimingUpdate(NetworkMessage netMsg) {
            // On a host, the server-side UpdateTiming has already changed the shared Driver
            // object, so the message is not read or applied a second time.
            if (!(GameManager.instance.isServer && GameManager.instance.isClient)) {
                TimingUpdateMessage timingUpdateMessage = netMsg.ReadMessage<TimingUpdateMessage>();
                drivers[timingUpdateMessage.connectionId].UpdateTiming(timingUpdateMessage);
            }
        }

        void OnClientReceiveTimeSync(NetworkMessage netMsg) {
            ServerTimeMessage stm = netMsg.ReadMessage<ServerTimeMessage>();
            // Adds half the round trip, converted from milliseconds, to the server timestamp.
            // Example: a timestamp of 120.0 with an RTT of 80 ms gives 120.0 + 0.04 = 120.04.
            _time = stm.timeStamp + NetworkManager.singleton.client.GetRTT() / 2f / 1000f;
            isSynchronizing = false;
        }

        void OnServerReceiveSessionChange(NetworkMessage netMsg) {
            // A message from a connection that is not an admin is dropped without being read.
            if (GameManager.instance.isAdmin(netMsg.conn.connectionId)) {
                SessionChange sessionChange = netMsg.ReadMessage<SessionChange>();

                currentSession = sessionChange.session;
                lapsComplete = 0;
                // Restarts the server clock; clients pick up the reset value on their next time
                // sync.
                _time = 0;
                foreach(var conn in NetworkServer.connections) {
                    if (conn != null) {
                        // Removing every player object makes UpdateDriverOnCourse mark each driver
                        // off course on the next fixed step.
                        NetworkServer.DestroyPlayersForConnection(conn);
                    }
                }
                foreach(var driver in drivers.Values) {
                    driver.Reset();
                }

                // Sent to all connections, including the host's own client, whose handler then
                // resets state and replays.
                NetworkServer.SendToAll(RalbeNixMessageType.SessionChange, sessionChange);
            }
        }

        void OnClientReceiveSessionChange(NetworkMessage netMsg)
        {
            // Stays set until the next ServerTimeSync message.
            isSynchronizing = true;
            SessionChange sessionChange = netMsg.ReadMessage<SessionChange>();
            currentSession = sessionChange.session;
            lapsComplete = 0;

            foreach (var driver in drivers.Values)
            {
                driver.Reset();
            }

            // Do not record main menu scene.
            if (
                !GameManager.instance.isDedicatedServer &&
                SceneManager.GetActiveScene().name != "MainMenu"
            ) {
                // Stops and saves the previous session's replay, prefixed with that session's name,
                // before starting a new one.
                if (RalbeNix.ReplaySystem.ReplayManager.instance.IsRecording) {
                    RalbeNix.ReplaySystem.ReplayManager.instance.StopRecording(recordedSession.ToString() + "-");
                }
                RalbeNix.ReplaySystem.ReplayManager.instance.StartRecording();
                // Remembered so the next stop saves under this session's name, even though
                // currentSession may have changed by then.
                recordedSession = currentSession;
            }
        }

        void OnClientReceiveSessionUpdate(NetworkMessage netMsg) {
            SessionUpdate sessionUpdate = netMsg.ReadMessage<SessionUpdate>();
            // Mirrors the values that the server's UpdateSession broadcasts.
            sessionStatus = sessionUpdate.status;
            lapsComplete = sessionUpdate.lapsComplete;
        }

        /// <summary>
        /// Example: with qualifyingTime 900 and _time 120, sessionTime is 780. Practice and
        /// qualifying can go negative once time is up. In a race with raceStartClock 300, _time 250
        /// gives 50 with laps frozen, and _time 301 gives 0 with laps free.
        /// </summary>
        void Update() {
            _time += Time.deltaTime;

            if (currentSession == SessionTypes.Practice) {
                sessionTime = Rules.instance.practiceTime - _time;
                freezeLaps = false;
            } else if (currentSession == SessionTypes.Qualifying) {
                sessionTime = Rules.instance.qualifyingTime - _time;
                freezeLaps = false;
            } else if (currentSession == SessionTypes.Race) {
                if (Rules.instance.raceStartClock - _time < 0) {
                    sessionTime = 0;
                    freezeLaps = false;
                }
                else {
                    sessionTime = Rules.instance.raceStartClock - _time;
                    freezeLaps = true;
                }
            }
        }

        void OnLevelFinishedLoading(UnityEngine.SceneManagement.Scene scene, LoadSceneMode mode) {
            // Going back to the main menu saves the running replay, named after the current
            // session, and starts no new one.
            if (scene.name == "MainMenu") {
                if (RalbeNix.ReplaySystem.ReplayManager.instance.IsRecording) {
                    RalbeNix.ReplaySystem.ReplayManager.instance.StopRecording(currentSession.ToString() + "-");
                }
                return;
            }

            // If the active scene is not main menu, and replay is not already running,
            // start recording a replay.
            if (RalbeNix.ReplaySystem.ReplayManager.instance.CurrentReplay == null) {
                RalbeNix.ReplaySystem.ReplayManager.instance.StartRecording();
                recordedSession = currentSession;
            }
        }

        /// <summary>
        /// Only sends a request: local state changes when the server echoes the change back. It
        /// needs a connected client.
        /// </summary>
        public void ChangeSession (SessionTypes sessionType) {
            SessionChange sessionChange = new SessionChange {
                session = sessionType
            };
            GameManager.instance.client.Send(RalbeNixMessageType.SessionChange, sessionChange);
        }

        /// <summary>
        /// Cycles Practice, then Qualifying, then Race, then back to Practice.
        /// </summary>
        public void NextSession() {
            SessionTypes newSessionType = SessionTypes.Practice;
            if (currentSession == SessionTypes.Practice) {
                newSessionType = SessionTypes.Qualifying;
            } else if (currentSession == SessionTypes.Qualifying) {
                newSessionType = SessionTypes.Race;
            }

            ChangeSession(newSessionType);
        }

        /// <summary>
        /// Steps backwards: Practice to Race, Qualifying to Practice, Race to Qualifying.
        /// </summary>
        public void PrevSession() {
            SessionTypes newSessionType = SessionTypes.Qualifying;
            if (currentSession == SessionTypes.Practice) {
                newSessionType = SessionTypes.Race;
            } else if (currentSession == SessionTypes.Qualifying) {
                newSessionType = SessionTypes.Practice;
            }

            ChangeSession(newSessionType);
        }

        public void RestartSession() {
            // Re-sending the same session resets laps, the clock and every driver.
            ChangeSession(currentSession);
        }

        /// <summary>
        /// Keeps sending the current server clock every five seconds, reusing one message, until
        /// the coroutine is stopped.
        /// </summary>
        IEnumerator SynchronizeTime(NetworkConnection conn) {
            ServerTimeMessage stm = new ServerTimeMessage {
                timeStamp = _time
            };
            conn.Send(RalbeNixMessageType.ServerTimeSync, stm);

            while(true) {
                stm.timeStamp = _time;
                conn.Send(RalbeNixMessageType.ServerTimeSync, stm);
                yield return new WaitForSeconds(5f);
            }
        }

        public void UpdateSession(SessionStates status, int lap) {
            // Broadcasts only when the status or lap count changes; the assignments inside the
            // initializer update the fields and the message together.
            if (status != sessionStatus || lap != lapsComplete) {
                SessionUpdate sessionUpdate = new SessionUpdate {
                    status = sessionStatus = status,
                    lapsComplete = lapsComplete = lap
                };
                NetworkServer.SendToAll(RalbeNixMessageType.SessionUpdate, sessionUpdate);
            }
        }
        
        /// <summary>
        /// Records the completed lap on the server's driver, then broadcasts the driver's updated
        /// timing.
        /// </summary>
        public void UpdateTiming(NetworkConnection conn, int lastLap, float lastLapTime) {
            Driver driver = drivers[conn.connectionId];
            driver.UpdateTiming(lastLap, lastLapTime);
            NetworkServer.SendToAll(RalbeNixMessageType.TimingUpdate, driver.ToTimingUpdateMessage());
        }

        /// <summary>
        /// Broadcasts the timing unchanged; it is used when a driver's on-course state flips.
        /// </summary>
        public void UpdateTiming(NetworkConnection conn) {
            Driver driver = drivers[conn.connectionId];
            NetworkServer.SendToAll(RalbeNixMessageType.TimingUpdate, driver.ToTimingUpdateMessage());
        }

        public static string FormatTime(float time) {
            TimeSpan timeSpan = TimeSpan.FromSeconds(time);
            // Example: 3725 seconds gives "01:02:05". Whole days are not shown.
            return string.Format("{0:D2}:{1:D2}:{2:D2}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
        }

        public static string FormatStartClock(float time) {
            TimeSpan timeSpan = TimeSpan.FromSeconds(time);
            // Milliseconds are cut to hundredths. Example: 65.5 gives "01:05.50".
            return string.Format("{0:D2}:{1:D2}.{2:D2}", timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds / 10);
        }

        public static string FormatLapTime(float time) {
            TimeSpan timeSpan = TimeSpan.FromSeconds(time);
            // Example: 83.25 gives "01:23.250". Whole hours are not shown.
            return string.Format(
                "{0:D2}:{1:D2}.{2:D3}", 
                timeSpan.Minutes, 
                timeSpan.Seconds,
                timeSpan.Milliseconds
            );
        }

        // Distance is distance travelled in one lap.
        public static string FormatLapSpeed(float lapTime, double distance) {
            // Distance per second times 3600 gives distance per hour. Example: 2.5 over a
            // 90-second lap gives 100.000, printed as "100.000mph". A lap time of 0 gives an empty
            // string.
            return lapTime != 0 ? 
                (distance / lapTime * 3600).ToString("F3") + "mph" : 
                string.Empty;
        }
    }
}
