/*
 * Runs the game's jobs end to end under xunit. All but two facts begin with Scene.Start, drive the
 * game through Scene.Join, Scene.Press and Scene.Console commands, and advance time with
 * Runner.Step or Runner.Run. They then assert on the shared singletons (GameManager, RaceManager,
 * CameraManager, ReplayManager and others), on HUD text found by path through Scene.Text, and on
 * messages a joined NetworkClient receives. Client handlers are registered before the steps that
 * send, so only later messages are collected. The console fact instead feeds Program.Main a
 * scripted standard input, and the message fact needs no scene, only NetworkWriter and
 * NetworkReader round trips.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelroRa.Water;
using Host;
using BelroRa.Water.Internal;
using RalbeNix;
using RalbeNix.Messages;
using RalbeNix.RaceSystem;
using RalbeNix.ReplaySystem;
using RalbeNix.ReplaySystem.Events;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests {
    /// <summary>
    /// One test for each of the game's jobs, run as host/ runs the game.
    /// </summary>
    public class JobTests {
        /// <summary>
        /// Parses the text before the first space with the invariant culture, so "12.5 x" reads
        /// 12.5 on any locale. Text without a space is parsed whole, and a non-number throws
        /// FormatException.
        /// </summary>
        static float Number(string text) { return float.Parse(text.Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture); }

        /// <summary>
        /// Nothing is stepped before the asserts, so Scene.Start alone must leave connection 0 as
        /// server, client and admin, with the clock already in step. The session clock reads one
        /// second under an hour.
        /// </summary>
        [Fact]
        public void HostingStartsServerAndOwnAdminClientAndSyncsTheClock() {
            Scene.Start();
            Assert.True(GameManager.instance.isServer && GameManager.instance.isClient);
            Assert.True(GameManager.instance.isClientAdmin && GameManager.instance.isAdmin(0));
            Assert.False(RaceManager.instance.isSynchronizing);
            Assert.Equal("Practice", Scene.Text("SessionInfo/SessionName"));
            Assert.Equal("00:59:59", Scene.Text("SessionInfo/SessionTime"));
        }

        /// <summary>
        /// Connection ids double as names: boat "0" and result row 0 belong to the host, and "1" to
        /// the first joiner, both on the Default team. The host boat starts at x 120, the centre of
        /// checkpoint 0 in the course fact.
        /// </summary>
        [Fact]
        public void AJoiningPlayerGetsABoatDriverRowAndLivery() {
            Scene.Start();
            Scene.Join("Second");
            GameObject host = Scene.Boat("0"), second = Scene.Boat("1");
            Assert.NotNull(second);
            Assert.Equal(120f, host.transform.position.x, 1);
            Assert.Equal("Tester", Scene.Text("Results/0/Name"));
            Assert.Equal("Default", Scene.Text("Results/0/Team"));
            Assert.Equal("Second", Scene.Text("Results/1/Name"));
            Assert.Equal("Default", Scene.Text("Results/1/Team"));

            Assert.Equal("Teams/Default", host.GetComponent<Player>().team);
            Texture2D livery = (Texture2D)host.GetComponent<Renderer>().material.mainTexture;
            Assert.Equal(TextureFormat.DXT5, livery.format);
            Assert.Equal(4, livery.width);
        }

        /// <summary>
        /// Scene.Start makes the host an admin, so the flag is cleared and one step is taken to let
        /// the panel go. A wrong password must keep it away, and only "secret" sets isClientAdmin
        /// and brings the panel back within one step.
        /// </summary>
        [Fact]
        public void AdminIsGrantedOnlyOnTheRightPasswordAndShowsThePanel() {
            Scene.Start();
            GameManager.instance.isClientAdmin = false;
            Runner.Step();
            Assert.Null(GameObject.Find("AdminPanel"));
            GameManager.instance.RequestAdmin("wrong");
            Runner.Step();
            Assert.Null(GameObject.Find("AdminPanel"));
            GameManager.instance.RequestAdmin("secret");
            Runner.Step();
            Assert.True(GameManager.instance.isClientAdmin);
            Assert.NotNull(GameObject.Find("AdminPanel"));
        }

        /// <summary>
        /// The driver is taken before the click, so the later tuple check proves the same Driver
        /// object is reset in place rather than swapped for a new one. Lap 2, finished and 100 s
        /// are set first so that the reset shows.
        /// </summary>
        [Fact]
        public void NextSessionResetsDriversRemovesBoatsAndSavesTheReplay() {
            Scene.Start();
            Driver driver = RaceManager.instance.drivers[0];
            driver.lap = 2;
            driver.isFinished = true;
            driver.totalTime = 100;
            string replays = Path.Combine(Application.persistentDataPath, "Replays");
            // Counting the existing Practice-* files lets the fact pass with earlier replays on
            // disk. Directory.GetFiles throws if the Replays folder is absent, so the folder has
            // to exist by this point.
            int saved = Directory.GetFiles(replays, "Practice-*").Length;
            Scene.Console("click", "NextSession");
            Runner.Step();
            // One NextSession click moves Practice to Qualifying, clears boat 0, saves exactly one
            // Practice replay and starts recording again. A Drive click then spawns the boat anew.
            Assert.Equal(SessionTypes.Qualifying, RaceManager.instance.currentSession);
            Assert.Null(Scene.Boat("0"));
            Assert.Equal((0, false, 0f), (driver.lap, driver.isFinished, driver.totalTime));
            Assert.Equal(saved + 1, Directory.GetFiles(replays, "Practice-*").Length);
            Assert.True(ReplayManager.instance.IsRecording);
            Scene.Console("click", "Drive");
            Runner.Step();
            Assert.NotNull(Scene.Boat("0"));
        }

        /// <summary>
        /// Runs five seconds at full throttle with rudder 1 and canard -1. Unity reports local
        /// angles in 0–360, so 325 is the rudder at -35 degrees and 345 the canard at -15, and the
        /// heading ends between 20 and 90.
        /// </summary>
        [Fact]
        public void ThrottleDrivesTheBoatAndTheControlsMoveItsParts() {
            Scene.Start();
            GameObject boat = Scene.Boat("0");
            Scene.Console("axis", "Throttle", "1");
            Scene.Console("axis", "Rudder", "1");
            Scene.Console("axis", "Canard", "-1");
            Scene.Console("run", "5");
            Assert.True(Number(Scene.Text("Telemetry/Speedometer/Text")) > 5);
            Assert.True(Number(Scene.Text("Telemetry/Tachometer/Text")) > 5000);
            Hydroplane hydroplane = boat.GetComponent<Hydroplane>();
            Assert.Equal(325f, hydroplane._rudder.localEulerAngles.y, 1);
            Assert.Equal(345f, hydroplane._canard.localEulerAngles.x, 1);
            Assert.InRange(boat.transform.eulerAngles.y, 20f, 90f);
            // Reversing the rudder for another five seconds must swing the heading past north to
            // 270–350 degrees.
            Scene.Console("axis", "Rudder", "-1");
            Scene.Console("run", "5");
            Assert.InRange(boat.transform.eulerAngles.y, 270f, 350f);
            // The propeller's rotation is copied before one step to show that it turns every step.
            // The first AudioSource is taken as the engine sound, whose pitch must be above 1.4 at
            // full throttle.
            Quaternion prop = hydroplane._propeller.localRotation;
            Runner.Step();
            Assert.NotEqual(prop, hydroplane._propeller.localRotation);
            AudioSource engine = boat.GetComponents<AudioSource>()[0];
            Assert.True(engine.isPlaying && engine.pitch > 1.4f);

            // Sets pitch 20 and roll 10 at heading 90. The R key must right the boat within one
            // step, zeroing pitch and roll while keeping the heading within two degrees.
            boat.transform.rotation = Quaternion.Euler(20, 90, 10);
            Scene.Console("key", "R");
            Runner.Step();
            Vector3 euler = boat.transform.eulerAngles;
            Assert.Equal(0f, euler.x, 1);
            Assert.InRange(euler.y, 88f, 92f);
            Assert.Equal(0f, euler.z, 1);
        }

        /// <summary>
        /// Over one second the joined client gets 8 to 10 BoatSync messages, so no more than one
        /// per tenth of a second. The first of them carries the host boat's netId.
        /// </summary>
        [Fact]
        public void BoatStateIsSentAtMostEveryTenthRelayedAndBlendedElsewhere() {
            Scene.Start();
            NetworkClient client = Scene.Join("Second");
            List<RalbeNixMessage> received = new List<RalbeNixMessage>();
            client.RegisterHandler(RalbeNixMessageType.BoatSync, m => received.Add(m.ReadMessage<RalbeNixMessage>()));
            Runner.Run(1f);
            Assert.InRange(received.Count, 8, 10);
            Assert.Equal(Scene.Boat("0").GetComponent<NetworkIdentity>().netId, received[0].netId);

            GameObject second = Scene.Boat("1");
            NetworkInstanceId secondId = second.GetComponent<NetworkIdentity>().netId;
            Vector3 start = second.transform.position;
            // Pushes state for boat 1 placed 20 m ahead, moving at 10 m/s forward and turning 1
            // rad/s about y. After half a second it must have moved more than 10 m. The stored
            // sync rotation must reach 25–30 degrees, the window that 0.5 rad, about 28.6 degrees,
            // falls in.
            client.Send(RalbeNixMessageType.BoatSync, new RalbeNixMessage {
                netId = secondId,
                position = start + new Vector3(0, 0, 20),
                rotation = Quaternion.identity,
                velocity = new Vector3(0, 0, 10),
                angularVelocity = new Vector3(0, 1, 0)
            });
            Runner.Run(0.5f);
            Assert.True(second.transform.position.z > start.z + 10);
            Assert.InRange(Quaternion.Angle(Quaternion.identity, second.GetComponent<Hydroplane>().syncMessage.rotation), 25f, 30f);

            // After the move to Qualifying, a BoatSync for boat 1's netId must print nothing to
            // standard error, which is swapped for a StringWriter for that one step.
            RaceManager.instance.ChangeSession(SessionTypes.Qualifying);
            Runner.Step();
            TextWriter stderr = System.Console.Error;
            StringWriter errors = new StringWriter();
            System.Console.SetError(errors);
            client.Send(RalbeNixMessageType.BoatSync, new RalbeNixMessage { netId = secondId });
            Runner.Step();
            // Standard error is restored before the assert, so even a failing Assert.Equal leaves
            // later facts writing to the real stream.
            System.Console.SetError(stderr);
            Assert.Equal("", errors.ToString());
        }

        /// <summary>
        /// Left alone for three seconds, the hull must settle at 0.3–0.5 m and nearly stop without
        /// spray. After five seconds at full throttle, each emitter in turn is left as the only one
        /// enabled. One step must then add particles to the shared Splash system, with the
        /// emitter's type name as the failure message.
        /// </summary>
        [Fact]
        public void TheHullFloatsAndSpraysAtSpeed() {
            Scene.Start();
            GameObject boat = Scene.Boat("0");
            ParticleSystem splash = GameObject.Find("Splash").GetComponent<ParticleSystem>();
            Runner.Run(3f);
            Assert.InRange(boat.transform.position.y, 0.3f, 0.5f);
            Assert.True(boat.GetComponent<Rigidbody>().velocity.magnitude < 0.2f);
            Assert.Equal(0, splash.particleCount);
            Scene.Console("axis", "Throttle", "1");
            Runner.Run(5f);
            MonoBehaviour[] emitters = { boat.GetComponent<SplashEmitter>(), boat.GetComponent<SkidfinEmitter>(), boat.transform.Find("Propeller").GetComponent<PropEmitter>() };
            foreach (MonoBehaviour emitter in emitters) {
                foreach (MonoBehaviour e in emitters) e.enabled = e == emitter;
                int count = splash.particleCount;
                Runner.Step();
                Assert.True(splash.particleCount > count, emitter.GetType().Name);
            }
        }

        /// <summary>
        /// Drives eight seconds at full throttle, then moves the rigidbody to the two ends of the
        /// course, three seconds apart. The collected update has lap 2 while lastLap is 1, matching
        /// how UpdateTiming in the rule facts numbers the lap just begun.
        /// </summary>
        [Fact]
        public void CrossingTheLineTwiceTimesALapOnEveryClient() {
            Scene.Start();
            NetworkClient client = Scene.Join("Second");
            List<TimingUpdateMessage> updates = new List<TimingUpdateMessage>();
            client.RegisterHandler(RalbeNixMessageType.TimingUpdate, m => updates.Add(m.ReadMessage<TimingUpdateMessage>()));
            GameObject boat = Scene.Boat("0");
            Scene.Console("axis", "Throttle", "1");
            Runner.Run(8f);
            Driver driver = RaceManager.instance.drivers[0];
            Rigidbody rb = boat.GetComponent<Rigidbody>();
            // Back onto the line is no lap; past the other sector first, it is.
            rb.position = new Vector3(120, 0.4f, -10);
            Runner.Run(3f);
            Assert.Equal(0, driver.lastLap);
            rb.position = new Vector3(-120, 0.4f, -10);
            Runner.Run(3f);
            rb.position = new Vector3(120, 0.4f, -10);
            Runner.Run(3f);

            Assert.Equal(1, driver.lastLap);
            Assert.InRange(driver.lastLapTime, 8f, 10.5f);
            // The Last and Best HUD fields use FormatLapTime, while the results row shows the best
            // lap as a speed ending in "mph".
            Assert.Equal(RaceManager.FormatLapTime(driver.lastLapTime), Scene.Text("Timing/Last"));
            Assert.Equal(RaceManager.FormatLapTime(driver.bestLapTime), Scene.Text("Timing/Best"));
            Assert.Equal("1", Scene.Text("Results/0/Laps"));
            Assert.EndsWith("mph", Scene.Text("Results/0/Best"));
            Assert.Contains(updates, u => u.connectionId == 0 && u.lap == 2 && u.lapTime == driver.lastLapTime);
        }

        /// <summary>
        /// In the starting Practice session each driver gets one lap, the time passed with lap 2.
        /// The faster 50 s lap moves row "1" to the top of the results transform, so the ranking is
        /// kept as sibling order and Pos follows it.
        /// </summary>
        [Fact]
        public void TheResultsTableFollowsTheStandings() {
            Scene.Start();
            Scene.Join("Second");
            RaceManager.instance.drivers[0].UpdateTiming(2, 60f);
            RaceManager.instance.drivers[1].UpdateTiming(2, 50f);
            Runner.Step();
            Transform results = RaceManager.instance.uiResults.transform;
            Assert.Equal(new[] { "1", "0" }, new[] { results.GetChild(0).name, results.GetChild(1).name });
            Assert.Equal("1", Scene.Text("Results/1/Pos"));
            Assert.Equal("2", Scene.Text("Results/0/Pos"));
        }

        /// <summary>
        /// After one second the HUD shows "FPS: 50.0" and a Ping line. In Practice the laps panel
        /// is hidden and Drive is open.
        /// </summary>
        [Fact]
        public void TheHudShowsSessionClockLapsAndDriveButton() {
            Scene.Start();
            Runner.Run(1f);
            Assert.Equal("FPS: 50.0", Scene.Text("FPS"));
            Assert.StartsWith("Ping: ", Scene.Text("Ping"));
            Assert.False(RaceScene.hud.transform.Find("Race/Laps").gameObject.activeSelf);
            Assert.True(GameObject.Find("Drive").GetComponent<Button>().interactable);

            // 5.2 s into the race, the start clock reads 4:5x in both places, and "0 / 3" shows
            // completed laps over the race length. Drive stays open until raceStartClock is
            // zeroed, and 0.1 s later it is shut.
            RaceManager.instance.ChangeSession(SessionTypes.Race);
            Runner.Run(5.2f);
            Assert.Equal("Race", Scene.Text("SessionInfo/SessionName"));
            Assert.Matches(@"^04:5\d\.\d\d : 0 / 3$", Scene.Text("SessionInfo/SessionTime"));
            Assert.Matches(@"^4:5\d$", Scene.Text("Race/Clock/MinSec"));
            Assert.Equal("0/3", Scene.Text("Race/Laps/Text"));
            Assert.True(GameObject.Find("Drive").GetComponent<Button>().interactable);
            Rules.instance.raceStartClock = 0;
            Runner.Run(0.1f);
            Assert.False(GameObject.Find("Drive").GetComponent<Button>().interactable);
        }

        /// <summary>
        /// Length is compared as the double 0.81. Checkpoint 1's distance equals its straight-line
        /// distance from checkpoint 0 at (120, 0, 0), so distances count from the first checkpoint.
        /// </summary>
        [Fact]
        public void TheCourseHasItsLengthCentreCheckpointsAndClosedPath() {
            Scene.Start();
            CourseSettings course = CourseSettings.instance;
            Assert.Equal(0.81, course.length);
            Assert.Equal(0f, course.courseCenter.magnitude, 3);
            Assert.Equal(8, course.checkpoints.Count);
            Assert.Equal(new Vector3(120, 0, 0), course.checkpoints[0].center);
            Assert.Equal(Vector3.Distance(course.checkpoints[0].center, course.checkpoints[1].center), course.checkpoints[1].distance, 3);
        }

        /// <summary>
        /// Insert swaps the onboard camera from Cockpit to Chase and PageDown enters the TV group.
        /// Home picks another TV camera and KeypadPlus moves the target to boat "1". Delete then
        /// leaves the TV group onto that boat's Chase camera, so the onboard choice carries across
        /// a target change.
        /// </summary>
        [Fact]
        public void CameraKeysCycleOnboardAndTvCamerasAndTargets() {
            Scene.Start();
            Scene.Join("Second");
            CameraManager cameras = CameraManager.instance;
            Assert.Equal("Cockpit", cameras.currentCamera.name);
            OnlyTheActiveCameraIsOn();
            Scene.Press(KeyCode.Insert);
            Assert.Equal("Chase", cameras.currentCamera.name);
            Assert.False(cameras.TargetCameras[0].GetComponent<Camera>().enabled);
            Scene.Press(KeyCode.PageDown);
            Assert.True(cameras.IsTVGroup);
            GameObject tv = cameras.GetActiveCamera();
            OnlyTheActiveCameraIsOn();
            Scene.Press(KeyCode.Home);
            Assert.NotSame(tv, cameras.GetActiveCamera());
            Scene.Press(KeyCode.KeypadPlus);
            Assert.Equal("1", cameras.TargetObject.name);
            Scene.Press(KeyCode.Delete);
            Assert.False(cameras.IsTVGroup);
            Assert.Same(Scene.Boat("1").transform.Find("Cameras/Chase").gameObject, cameras.currentCamera);
            OnlyTheActiveCameraIsOn();

            // Holding LookLeft for one second turns the onboard camera to local yaw 295, which is
            // -65 degrees.
            CrossPlatformInput("LookLeft", true);
            Runner.Run(1f);
            Assert.Equal(295f, cameras.currentCamera.transform.localEulerAngles.y, 1);
        }

        /// <summary>
        /// Camera.allCameras lists only enabled cameras, so Assert.Single fails unless exactly one
        /// is on, and that one must belong to the active camera object.
        /// </summary>
        static void OnlyTheActiveCameraIsOn() {
            Assert.Same(CameraManager.instance.GetActiveCamera().GetComponent<Camera>(), Assert.Single(Camera.allCameras));
        }

        /// <summary>
        /// Standard input holds two commands. The output must begin with the missing replay echoed
        /// after "? " and then the screen dump naming the Cockpit camera path, so the loop goes on
        /// past the bad file. Main returning at all shows that it stops when input runs out.
        /// </summary>
        [Fact]
        public void TheConsoleShowsTheViewAndGoesOnPastAMissingReplay() {
            StringWriter output = new StringWriter();
            System.Console.SetIn(new StringReader("replay nosuchfile\nscreen\n"));
            System.Console.SetOut(output);
            Program.Main(new string[0]);
            Assert.StartsWith("? replay nosuchfile\nCamera: Players/0/Cameras/Cockpit\nHUD/", output.ToString());
        }

        /// <summary>
        /// Turns a button press or release into a console "button" command with 1 or 0.
        /// </summary>
        static void CrossPlatformInput(string button, bool down) { Scene.Console("button", button, down ? "1" : "0"); }

        /// <summary>
        /// Three seconds at full throttle give 25 to 32 events, about one per tenth of a second.
        /// Saving and loading must keep the count and event 20's position and time exactly.
        /// </summary>
        [Fact]
        public void ASavedReplayPlaysBackUnderTheReplayManagerAndTheCameraFollows() {
            Scene.Start();
            Scene.Console("axis", "Throttle", "1");
            Runner.Run(3f);
            List<ReplayBoatEvent> recorded = ReplayManager.instance.CurrentReplay;
            string path = ReplayManager.instance.StopRecording("Test-");
            List<ReplayBoatEvent> loaded = ReplayManager.Load(path);
            Assert.Equal(recorded.Count, loaded.Count);
            Assert.InRange(loaded.Count, 25, 32);
            Assert.Equal(recorded[20].position, loaded[20].position);
            Assert.Equal(recorded[20].replayTime, loaded[20].replayTime);

            // The replay is named by file name only, so the console finds it where StopRecording
            // saved it. After two seconds the first child of ReplayManager is the replay boat, the
            // camera targets it, and it lies within 1 m of the last event at or before 2 s.
            Scene.Console("replay", Path.GetFileName(path));
            Runner.Run(2f);
            Transform replayBoat = ReplayManager.instance.transform.GetChild(0);
            Assert.True(ReplayManager.instance.IsPlaying);
            Assert.Same(replayBoat.gameObject, CameraManager.instance.TargetObject);
            ReplayBoatEvent now = loaded.Last(e => e.replayTime <= 2f);
            Assert.True(Vector3.Distance(now.position, replayBoat.position) < 1f);
            // Two more seconds run past the end of the three-second recording, so playback has
            // stopped and the replay boat is removed.
            Runner.Run(2f);
            Assert.False(ReplayManager.instance.IsPlaying);
            Assert.Equal(0, ReplayManager.instance.transform.childCount);

            // Loading MainMenu while recording must stop the recording and write one more file to
            // the same folder.
            int saved = Directory.GetFiles(Path.GetDirectoryName(path)).Length;
            ReplayManager.instance.StartRecording();
            SceneManager.LoadScene("MainMenu");
            Assert.False(ReplayManager.instance.IsRecording);
            Assert.Equal(saved + 1, Directory.GetFiles(Path.GetDirectoryName(path)).Length);
        }

        /// <summary>
        /// With the surface at 0.5 and the point at 0.25, calm water gives 0.5 - 0.25 = 0.25. With
        /// isMoving set, the same point gives the opposite sign.
        /// </summary>
        [Fact]
        public void WaterHeightIsTheSurfaceUnderAPoint() {
            Scene.Start();
            GameObject.Find("Water").transform.position = new Vector3(0, 0.5f, 0);
            Vector3 point = new Vector3(5, 0.25f, 5);
            Assert.Equal(0.25f, WaterController.current.DistanceToWater(point, Time.time));
            WaterController.current.isMoving = true;
            Assert.Equal(-0.25f, WaterController.current.DistanceToWater(point, Time.time));
        }

        /// <summary>
        /// Two getTexture calls on one AsyncTexture must both be answered with the same Texture2D,
        /// so the file yields a single texture.
        /// </summary>
        [Fact]
        public void LiveriesLoadOnceAndShaderVariantsAreCached() {
            Scene.Start();
            string file = Path.Combine(Application.dataPath, TeamSelector.instance.GetSelectedTeam().directory, "Livery.dds");
            AsyncTexture load = new AsyncTexture(GameManager.instance, file);
            List<Texture2D> got = new List<Texture2D>();
            load.getTexture(got.Add);
            load.getTexture(got.Add);
            Assert.Equal(2, got.Count);
            Assert.Same(got[0], got[1]);
            Assert.Equal(48, got[0].GetRawTextureData().Length);
            byte[] dds = File.ReadAllBytes(file);
            // Assert.Throws matches the exact type, so LoadTextureDXT must throw System.Exception
            // itself. It must do so both for data cut 16 bytes short and for a zeroed byte 4, the
            // start of the DDS header's size field.
            Assert.Throws<System.Exception>(() => AsyncTexture.LoadTextureDXT(dds[..^16], TextureFormat.DXT5));
            dds[4] = 0;
            Assert.Throws<System.Exception>(() => AsyncTexture.LoadTextureDXT(dds, TextureFormat.DXT5));

            // Variants are cached by shader and keyword string. The same string returns the same
            // material, while "B A" is a different key despite holding the same keywords. The
            // keywords come from splitting on spaces, in order.
            Shader shader = Shader.Find("Standard");
            Material variant = UtilityShaderVariants.Instance.GetVariant(shader, "A B");
            Assert.Same(variant, UtilityShaderVariants.Instance.GetVariant(shader, "A B"));
            Assert.NotSame(variant, UtilityShaderVariants.Instance.GetVariant(shader, "B A"));
            Assert.Equal(new[] { "A", "B" }, variant.shaderKeywords);
        }

        /// <summary>
        /// A hand-built lobby keeps its Camera child inactive until it becomes connection 0's
        /// player object, which switches the camera on.
        /// </summary>
        [Fact]
        public void PersistentObjectsSurviveSceneLoadsOncePerNameAndTheLobbyCameraIsTheOwners() {
            Scene.Start();
            GameObject lobby = new GameObject("RaceLobby");
            new GameObject("Camera").transform.SetParent(lobby.transform);
            lobby.AddComponent<NetworkIdentity>();
            lobby.AddComponent<RaceLobby>();
            Assert.False(lobby.transform.GetChild(0).gameObject.activeSelf);
            NetworkServer.AddPlayerForConnection(NetworkServer.connections[0], lobby, 1);
            Assert.True(lobby.transform.GetChild(0).gameObject.activeSelf);

            // Loading MainMenu drops the HUD but keeps the GameManager and the lobby. A second
            // object named GameManager with PersistentGameObject must be destroyed within one
            // step, leaving the first. Unity's bool conversion is false once an object is
            // destroyed, which is what Assert.True(lobby) and Assert.False(copy) check.
            GameObject manager = GameObject.Find("GameManager");
            SceneManager.LoadScene("MainMenu");
            Assert.Null(GameObject.Find("HUD"));
            Assert.Same(manager, GameObject.Find("GameManager"));
            Assert.True(lobby);
            GameObject copy = new GameObject("GameManager");
            copy.AddComponent<PersistentGameObject>();
            Runner.Step();
            Assert.False(copy);
            Assert.Same(manager, GameObject.Find("GameManager"));
        }

        /// <summary>
        /// After one AddPlayer the list holds the host boat exactly once, and RemovePlayer leaves
        /// it empty.
        /// </summary>
        [Fact]
        public void PlayerListHoldsEachPlayerOnceOnAHost() {
            Scene.Start();
            PlayerManager players = GameObject.Find("Players").AddComponent<PlayerManager>();
            GameObject boat = Scene.Boat("0");
            players.AddPlayer(boat);
            Assert.Equal(new[] { boat }, players.playerList);
            players.RemovePlayer(boat);
            Assert.Empty(players.playerList);
        }

        [Fact]
        public void EveryMessageReadsBackAsWritten() {
            // One instance of each message type, with non-default values in its fields so that a
            // dropped field shows.
            MessageBase[] messages = {
                new AdminReply { granted = true },
                new AdminRequest { password = "secret" },
                new ChatMessage { connectionId = 3, name = "Tester", message = "hello" },
                new PlayerMessage { connectionId = 300, removed = true, isLocalPlayer = true, driverName = "Tester", team = "Default" },
                new RalbeNixMessage { netId = new NetworkInstanceId(7), throttle = 1, rudder = -0.5f, canard = 0.25f, position = new Vector3(1, 2, 3),
                    rotation = Quaternion.Euler(10, 20, 30), velocity = Vector3.one, acceleration = Vector3.up, angularVelocity = Vector3.right,
                    angularAcceleration = Vector3.forward, time = 80 },
                new RuleMessage { raceLength = 5, raceStartClock = 120, qualifyingLength = 2, qualifyingTime = 600, practiceTime = 1800 },
                new ServerTimeMessage { timeStamp = 12.5f },
                new SessionChange { session = SessionTypes.Race },
                new SessionUpdate { status = SessionStates.Finished, lapsComplete = 4 },
                new TimingMessage { connectionId = 2, lapTimes = new List<float> { 61.5f, 59.25f } },
                new TimingUpdateMessage { connectionId = 2, lap = 3, lapTime = 59.25f, isFinished = true, isOnCourse = true, totalTime = 180 },
                new ReplayBoatEvent { replayTime = 1.5f, netId = 7, throttle = 1, rudder = -0.5f, canard = 0.25f, position = new Vector3(1, 2, 3),
                    rotation = Quaternion.Euler(0, 90, 0), velocity = Vector3.one, acceleration = Vector3.up, angularVelocity = Vector3.right,
                    angularAcceleration = Vector3.forward, time = 40 },
            };
            // Each message is serialized and then read into a fresh instance made by Activator, so
            // every type needs a public parameterless constructor. Every public field is then
            // compared, and xunit compares the List<float> lapTimes element by element.
            foreach (MessageBase message in messages) {
                NetworkWriter writer = new NetworkWriter();
                message.Serialize(writer);
                MessageBase read = (MessageBase)System.Activator.CreateInstance(message.GetType());
                read.Deserialize(new NetworkReader(writer.ToArray()));
                foreach (System.Reflection.FieldInfo field in message.GetType().GetFields()) {
                    Assert.Equal(field.GetValue(message), field.GetValue(read));
                }
            }

            // Hand-writes a TimingMessage with connection id 2 and a count of 3, yet only two
            // floats. Reading the third runs off the buffer and must throw
            // IndexOutOfRangeException.
            NetworkWriter tooLong = new NetworkWriter();
            tooLong.Write(2);
            tooLong.Write(3);
            tooLong.Write(61.5f);
            tooLong.Write(59.25f);
            Assert.Throws<System.IndexOutOfRangeException>(() => new TimingMessage().Deserialize(new NetworkReader(tooLong.ToArray())));
        }
    }
}
