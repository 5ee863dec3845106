/*
 * Checks the rules beneath the jobs: ranking, session flow, lap timing, formatting, camera
 * wrap-around, mouse look, wing forces and HUD panels. The ranking facts replace the drivers with
 * synthetic ones from Drivers and read the order back through Standings after one step. The rest
 * start the scene, drive it through Scene and Runner, and assert on RaceManager, Rules,
 * CameraManager and HUD state.
 */
using System.Collections.Generic;
using System.Linq;
using Host;
using RalbeNix;
using RalbeNix.Messages;
using RalbeNix.RaceSystem;
using RalbeNix.ReplaySystem;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests {
    /// <summary>
    /// The rules and branches the jobs rest on, and the faults that were mended.
    /// </summary>
    public class RuleTests {
        /// <summary>
        /// Empties RaceManager's drivers and builds count drivers with connection ids from 10
        /// upwards, so d[i] has id 10 + i; Drivers(3) gives 10, 11 and 12. Each is registered under
        /// its id with a row in uiResults.
        /// </summary>
        static Driver[] Drivers(int count) {
            RaceManager.instance.drivers.Clear();
            Driver[] drivers = Enumerable.Range(10, count).Select(id => new Driver(RaceManager.instance.uiResults, new PlayerMessage { connectionId = id })).ToArray();
            foreach (Driver d in drivers) {
                RaceManager.instance.drivers[d.connectionId] = d;
            }
            return drivers;
        }

        /// <summary>
        /// Returns connection ids in position order. OrderBy is stable, so equal positions keep
        /// their array order.
        /// </summary>
        static int[] Standings(Driver[] drivers) { return drivers.OrderBy(d => d.position).Select(d => d.connectionId).ToArray(); }

        /// <summary>
        /// Finishers come first by total time: 11 (90 s), then 10 (100 s). Next comes 14 on lap 3,
        /// then lap 2 by distance, 13 (300) before 12 (100). Last come 15, on course, and then 16,
        /// the idle driver.
        /// </summary>
        [Fact]
        public void ARaceRanksFinishersByTimeThenLapThenDistanceThenWhoIsOnCourse() {
            Scene.Start();
            Driver[] d = Drivers(7);
            d[0].isFinished = true;
            d[0].totalTime = 100;
            d[1].isFinished = true;
            d[1].totalTime = 90;
            d[2].lap = 2;
            d[2].lapDistance = 100;
            d[3].lap = 2;
            d[3].lapDistance = 300;
            d[4].lap = 3;
            d[5].isOnCourse = true;
            RaceManager.instance.currentSession = SessionTypes.Race;
            Runner.Step();
            Assert.Equal(new[] { 11, 10, 14, 13, 12, 15, 16 }, Standings(d));
        }

        /// <summary>
        /// Driver 12 with 50 s leads 11 with 55 s, and 10, with no best lap set, comes last rather
        /// than first. The session's lap count is taken from qualifyingLength.
        /// </summary>
        [Fact]
        public void QualifyingRanksByBestLapWithNoLapLast() {
            Scene.Start();
            Driver[] d = Drivers(3);
            d[1].bestLapTime = 55;
            d[2].bestLapTime = 50;
            RaceManager.instance.currentSession = SessionTypes.Qualifying;
            Runner.Step();
            Assert.Equal(new[] { 12, 11, 10 }, Standings(d));
            Assert.Equal(Rules.instance.qualifyingLength, RaceManager.instance.sessionLaps);
        }

        /// <summary>
        /// Straight after ChangeSession the race mills. Once raceStartClock is cut to 1 s, it runs
        /// a second later. When driver 1 reaches raceLength laps, the next step finishes it with
        /// lapsComplete equal to raceLength. Distinct tolerates repeated updates, but the client
        /// must see Running then Finished, with no Milling.
        /// </summary>
        [Fact]
        public void ARaceMillsUntilTheStartClockThenRunsUntilTheLeaderHasTheLaps() {
            Scene.Start();
            NetworkClient client = Scene.Join("Second");
            List<SessionStates> told = new List<SessionStates>();
            client.RegisterHandler(RalbeNixMessageType.SessionUpdate, m => told.Add(m.ReadMessage<SessionUpdate>().status));
            RaceManager.instance.ChangeSession(SessionTypes.Race);
            Runner.Run(0.1f);
            Assert.Equal(SessionStates.Milling, RaceManager.instance.sessionStatus);
            Rules.instance.raceStartClock = 1f;
            Runner.Run(1f);
            Assert.Equal(SessionStates.Running, RaceManager.instance.sessionStatus);
            RaceManager.instance.drivers[1].lap = Rules.instance.raceLength;
            Runner.Step();
            Assert.Equal(SessionStates.Finished, RaceManager.instance.sessionStatus);
            Assert.Equal(Rules.instance.raceLength, RaceManager.instance.lapsComplete);
            Runner.Step();
            Assert.Equal(new[] { SessionStates.Running, SessionStates.Finished }, told.Distinct());
        }

        /// <summary>
        /// Eight seconds at full throttle before the start clock runs out must leave lap 0 and an
        /// empty current-lap field.
        /// </summary>
        [Fact]
        public void LapsAreFrozenUntilTheRaceStarts() {
            Scene.Start();
            RaceManager.instance.ChangeSession(SessionTypes.Race);
            Runner.Step();
            Scene.Console("click", "Drive");
            Scene.Console("axis", "Throttle", "1");
            Runner.Run(8f);
            Assert.Equal(0, RaceManager.instance.drivers[0].lap);
            Assert.Equal("", Scene.Text("Timing/Current"));
        }

        /// <summary>
        /// Traced with sessionLaps 2: lap 1 at 0 s stores nothing, and lap 2 stores 50 and is then
        /// overwritten with 45. Lap 3 appends 40, so the best is lap 2 at 40 s (index plus one) and
        /// the total is 45 + 40 = 85. Two stored laps finish the session.
        /// </summary>
        [Fact]
        public void DriverTimingAppendsOverwritesKeepsTheBestAndFinishes() {
            Scene.Start();
            RaceManager.instance.currentSession = SessionTypes.Qualifying;
            RaceManager.instance.sessionLaps = 2;
            Driver d = new Driver(new PlayerMessage());
            d.UpdateTiming(1, 0f);
            Assert.Empty(d.lapTimes);
            d.UpdateTiming(2, 50f);
            d.UpdateTiming(2, 45f);
            Assert.Equal(new[] { 45f }, d.lapTimes);
            Assert.False(d.isFinished);
            d.UpdateTiming(3, 40f);
            Assert.Equal(new[] { 45f, 40f }, d.lapTimes);
            Assert.Equal(2, d.bestLap);
            Assert.Equal(40f, d.bestLapTime);
            Assert.Equal(85f, d.totalTime);
            Assert.True(d.isFinished);
        }

        /// <summary>
        /// Rebuilding from the server's lap times [50, 45] alone must give the same current lap,
        /// last lap, last time and best time.
        /// </summary>
        [Fact]
        public void AJoiningClientGetsTheSameLapsFromTheLapTimes() {
            Scene.Start();
            Driver server = new Driver(new PlayerMessage());
            server.UpdateTiming(1, 0f);
            server.UpdateTiming(2, 50f);
            server.UpdateTiming(3, 45f);
            Driver joined = new Driver(new PlayerMessage());
            joined.UpdateTiming(new List<float>(server.lapTimes));
            Assert.Equal(server.lap, joined.lap);
            Assert.Equal(server.lastLap, joined.lastLap);
            Assert.Equal(server.lastLapTime, joined.lastLapTime);
            Assert.Equal(server.bestLapTime, joined.bestLapTime);
        }

        /// <summary>
        /// With an empty server password, even an empty request is refused. A session change from
        /// the non-admin client is then ignored, and its boat stays.
        /// </summary>
        [Fact]
        public void AdminIsRefusedOnAnEmptyPassword() {
            Scene.Start("");
            NetworkClient client = Scene.Join("Second");
            List<bool> replies = new List<bool>();
            client.RegisterHandler(RalbeNixMessageType.AdminReply, m => replies.Add(m.ReadMessage<AdminReply>().granted));
            client.Send(RalbeNixMessageType.AdminRequest, new AdminRequest { password = "" });
            Runner.Step();
            Assert.Equal(new[] { false }, replies);
            Assert.False(GameManager.instance.isAdmin(1));

            client.Send(RalbeNixMessageType.SessionChange, new SessionChange { session = SessionTypes.Race });
            Runner.Step();
            Assert.Equal(SessionTypes.Practice, RaceManager.instance.currentSession);
            Assert.NotNull(Scene.Boat("1"));
        }

        /// <summary>
        /// Starting from Practice: Next gives Qualifying, Restart resends Qualifying, Next gives
        /// Race, and Next wraps to Practice. Prev then wraps to Race, followed by Qualifying and
        /// Practice. Each click reaches the client as exactly one SessionChange.
        /// </summary>
        [Fact]
        public void SessionsCycleBothWays() {
            Scene.Start();
            List<SessionTypes> seen = new List<SessionTypes>();
            Scene.Join("Second").RegisterHandler(RalbeNixMessageType.SessionChange, m => seen.Add(m.ReadMessage<SessionChange>().session));
            foreach (string button in new[] { "NextSession", "RestartSession", "NextSession", "NextSession", "PrevSession", "PrevSession", "PrevSession" }) {
                Scene.Console("click", button);
                Runner.Step();
            }
            Assert.Equal(new[] { SessionTypes.Qualifying, SessionTypes.Qualifying, SessionTypes.Race, SessionTypes.Practice, SessionTypes.Race, SessionTypes.Qualifying, SessionTypes.Practice }, seen);
        }

        /// <summary>
        /// One step after the client disconnects, connection 1's driver, results row and boat are
        /// gone, while the host's boat stays.
        /// </summary>
        [Fact]
        public void ADisconnectRemovesTheDriverAndItsBoat() {
            Scene.Start();
            NetworkClient client = Scene.Join("Second");
            client.Disconnect();
            Runner.Step();
            Assert.False(RaceManager.instance.drivers.ContainsKey(1));
            Assert.Null(RaceManager.instance.uiResults.transform.Find("1"));
            Assert.Null(Scene.Boat("1"));
            Assert.NotNull(Scene.Boat("0"));
        }

        /// <summary>
        /// Places the boat on one side of the line (z 20), at the far end, then on the other side
        /// (z -20). The distances must never fall, and the last must exceed checkpoint 7's, so the
        /// run up to the line keeps growing instead of wrapping to zero.
        /// </summary>
        [Fact]
        public void TheLapDistanceGrowsAllTheWayToTheLine() {
            Scene.Start();
            Transform boat = Scene.Boat("0").transform;
            List<float> distances = new List<float>();
            foreach (Vector3 p in new[] { new Vector3(120, 0.4f, 20), new Vector3(-120, 0.4f, 0), new Vector3(120, 0.4f, -20) }) {
                boat.position = p;
                Runner.Step();
                distances.Add(RaceManager.instance.drivers[0].lapDistance);
            }
            Assert.Equal(distances.OrderBy(d => d), distances);
            Assert.True(distances[2] > CourseSettings.instance.checkpoints[7].distance);
        }

        /// <summary>
        /// 3725 s is 1 h 2 min 5 s, 245.5 s is 4 min 5.5 s, and 83.456 s is 1 min 23.456 s. A
        /// length of 1.0 in 100 s gives 1.0 × 3600 / 100 = 36, formatted with F3 in the current
        /// culture. A zero time gives an empty string.
        /// </summary>
        [Fact]
        public void TimesAreFormattedForClockStartClockLapAndSpeed() {
            Assert.Equal("01:02:05", RaceManager.FormatTime(3725));
            Assert.Equal("04:05.50", RaceManager.FormatStartClock(245.5f));
            Assert.Equal("01:23.456", RaceManager.FormatLapTime(83.456f));
            Assert.Equal((36.0).ToString("F3") + "mph", RaceManager.FormatLapSpeed(100f, 1.0));
            Assert.Equal("", RaceManager.FormatLapSpeed(0f, 1.0));
        }

        /// <summary>
        /// Delete and Insert each toggle between the two onboard cameras. Two PageDown presses
        /// reach TV group 1, a third wraps to 0, and PageUp wraps back to 1. KeypadMinus from the
        /// host wraps to the last boat, "1".
        /// </summary>
        [Fact]
        public void CamerasGroupsAndTargetsWrapAroundBothWays() {
            Scene.Start();
            Scene.Join("Second");
            CameraManager cameras = CameraManager.instance;
            Scene.Press(KeyCode.Delete);
            Assert.Equal("Chase", cameras.currentCamera.name);
            Scene.Press(KeyCode.Insert);
            Assert.Equal("Cockpit", cameras.currentCamera.name);
            Scene.Press(KeyCode.PageDown);
            Scene.Press(KeyCode.PageDown);
            Assert.Equal(1, cameras.CurrentGroup);
            Scene.Press(KeyCode.PageDown);
            Assert.Equal(0, cameras.CurrentGroup);
            Scene.Press(KeyCode.PageUp);
            Assert.Equal(1, cameras.CurrentGroup);
            Scene.Press(KeyCode.KeypadMinus);
            Assert.Equal("1", cameras.TargetObject.name);
        }

        /// <summary>
        /// TV group 0 starts on Camera0. Six seconds at full throttle carry the boat far enough
        /// that the group switches to Camera1.
        /// </summary>
        [Fact]
        public void ATvTriggerSwitchesToItsCameraAsTheTargetPasses() {
            Scene.Start();
            Scene.Press(KeyCode.PageDown);
            TVCameraGroup group = CameraManager.instance.TVCameraGroups[0];
            Assert.Equal("Camera0", group.currentCamera.name);
            Scene.Console("axis", "Throttle", "1");
            Runner.Run(6f);
            Assert.Equal("Camera1", group.currentCamera.name);
        }

        /// <summary>
        /// With the cursor at (1280, 360) and End pressed, one second turns the cockpit camera to
        /// local yaw 110. Holding RightBracket for 0.2 s sets the field of view to 57.5.
        /// </summary>
        [Fact]
        public void MouseLookFollowsTheCursorAndBracketsZoom() {
            Scene.Start();
            GameObject cockpit = CameraManager.instance.currentCamera;
            Scene.Console("mouse", "1280", "360");
            Scene.Press(KeyCode.End);
            Runner.Run(1f);
            Assert.Equal(110f, cockpit.transform.localEulerAngles.y, 1);
            Scene.Console("hold", "RightBracket");
            Runner.Run(0.2f);
            Assert.Equal(57.5f, cockpit.GetComponent<Camera>().fieldOfView);
        }

        /// <summary>
        /// Builds a flat mesh spanning 2 along x and 1 along z, with Cl held at 1 and Cd at 0.5
        /// from -180 to 180. Moving at 20 along z without gravity, it must gain upward speed and
        /// lose forward speed within 0.1 s.
        /// </summary>
        [Fact]
        public void AWingLiftsAndDragsInTheAirflow() {
            Scene.Start();
            GameObject wing = new GameObject("Wing");
            Rigidbody rb = wing.AddComponent<Rigidbody>();
            rb.useGravity = false;
            rb.mass = 10;
            wing.AddComponent<MeshFilter>().mesh = new Mesh { vertices = new[] { new Vector3(-1, 0, -0.5f), new Vector3(1, 0, 0.5f) } };
            WingOld w = wing.AddComponent<WingOld>();
            w.rb = rb;
            w.Cl = new AnimationCurve(new Keyframe(-180, 1), new Keyframe(180, 1));
            w.Cd = new AnimationCurve(new Keyframe(-180, 0.5f), new Keyframe(180, 0.5f));
            rb.velocity = new Vector3(0, 0, 20);
            Runner.Run(0.1f);
            Assert.True(rb.velocity.y > 0);
            Assert.True(rb.velocity.z < 20);
        }

        /// <summary>
        /// Qualifying shows the laps panel and hides the race clock, and changing back to Practice
        /// must hide the laps panel again.
        /// </summary>
        [Fact]
        public void GoingFromQualifyingToPracticeHidesTheLapsPanel() {
            Scene.Start();
            Transform race = RaceScene.hud.transform.Find("Race");
            RaceManager.instance.ChangeSession(SessionTypes.Qualifying);
            Runner.Step();
            Assert.True(race.Find("Laps").gameObject.activeSelf);
            Assert.False(race.Find("Clock").gameObject.activeSelf);
            RaceManager.instance.ChangeSession(SessionTypes.Practice);
            Runner.Step();
            Assert.False(race.Find("Laps").gameObject.activeSelf);
        }

        /// <summary>
        /// In the replay job fact, loading MainMenu stops recording. With RaceManager destroyed
        /// first, the same load must leave recording on.
        /// </summary>
        [Fact]
        public void ADestroyedRaceManagerNoLongerAnswersSceneLoads() {
            Scene.Start();
            Object.Destroy(RaceManager.instance.gameObject);
            Runner.Step();
            SceneManager.LoadScene("MainMenu");
            Assert.True(ReplayManager.instance.IsRecording);
        }
    }
}
