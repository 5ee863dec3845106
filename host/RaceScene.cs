// The engine's part of the game: the race scene, the main menu scene and the prefabs, built in code
// with the objects and names the scripts look up. The art is blank: boxes and plain materials.
using System;
using System.Collections.Generic;
using BelroRa.Water;
using RalbeNix;
using RalbeNix.HUD;
using RalbeNix.RaceSystem;
using RalbeNix.ReplaySystem;
using RalbeNix.Utility;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.Cameras;

namespace Host {
    /// <summary>
    /// Builds the scenes and prefabs in code. Register gives SceneManager a builder for each scene
    /// name and files a result-row template with Resources, and Build fills the Race scene.
    /// </summary>
    public static class RaceScene {
        /// <summary>
        /// The HUD root of the last Race build. Build sets it before calling Panel, which parents
        /// every panel under it.
        /// </summary>
        public static GameObject hud;

        public static void Register() {
            SceneManager.Register("Race", Build);
            SceneManager.Register("MainMenu", () => { });
            // A template row for the results table: a Result root with one Text child per column,
            // filed under GUI/Result.
            GameObject row = Make("Result", null);
            foreach (string cell in new[] { "Pos", "Name", "Team", "Laps", "Best" }) Make(cell, row.transform, typeof(Text));
            Resources.Register("GUI/Result", row);
        }

        /// <summary>
        /// The parent is set without keeping the world position, so the local transform is the one
        /// the object was made with, and a null parent leaves it at the root. Components are added
        /// in the given order.
        /// </summary>
        static GameObject Make(string name, Transform parent, params Type[] components) {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            foreach (Type type in components) go.AddComponent(type);
            return go;
        }

        /// <summary>
        /// The local position is set before the components are added, so any component that reads
        /// its position when added already sees the final one.
        /// </summary>
        static GameObject Place(string name, Transform parent, Vector3 position, params Type[] components) {
            GameObject go = Make(name, parent);
            go.transform.localPosition = position;
            foreach (Type type in components) go.AddComponent(type);
            return go;
        }

        /// <summary>
        /// Order matters here. The race manager is kept for the results container and the admin
        /// buttons made later, hud is assigned before any Panel call, and each HUD script is added
        /// after the children it looks up by name.
        /// </summary>
        static void Build() {
            GameObject manager = Make("GameManager", null, typeof(PersistentGameObject), typeof(GameManager), typeof(TeamSelector), typeof(Rules));
            manager.GetComponent<GameManager>().playerPrefab = Boat();
            RaceManager race = Make("RaceManager", null, typeof(PersistentGameObject), typeof(RaceManager)).GetComponent<RaceManager>();
            Make("ReplayManager", null, typeof(PersistentGameObject), typeof(ReplayManager));

            // An oval course of eight gates; the start/finish line is the gate at angle 0.
            GameObject inner = Make("InnerBuoys", null), outer = Make("OuterBuoys", null);
            // Gate i sits at angle i·45°. Its inner buoy is on an ellipse of radii 100 (x) and 300
            // (z), and its outer buoy on radii 140 and 340. For i = 0 the gate spans x 100 to 140
            // on z = 0. The two buoys always differ by (40cos a, 0, 40sin a), so every gate is 40
            // wide.
            for (int i = 0; i < 8; i++) {
                float a = i * (float)Math.PI / 4;
                // Both rings use the names Buoy0 to Buoy7, so a lookup by name has to start from
                // InnerBuoys or OuterBuoys.
                Place("Buoy" + i, inner.transform, new Vector3(100 * (float)Math.Cos(a), 0, 300 * (float)Math.Sin(a)));
                Place("Buoy" + i, outer.transform, new Vector3(140 * (float)Math.Cos(a), 0, 340 * (float)Math.Sin(a)));
            }
            Make("Course", null, typeof(CourseSettings));
            Make("Water", null, typeof(Water), typeof(WaterController));
            // ReplayManager finds this object by name when recording and reads the boats among its
            // children.
            Make("Players", null, typeof(NetworkIdentity));
            // On the start/finish gate's centre line x = 120, 30 units along z from the line at z
            // = 0, and 0.4 up.
            Place("StartPosition", null, new Vector3(120, 0.4f, -30), typeof(NetworkStartPosition));
            Make("Splash", null, typeof(ParticleSystem));
            // The 40-wide sector boxes fill the gate at angle 0 (x 100 to 140) and the gate at
            // 180° (x -140 to -100). Timing lists only sector 1 as a non-start sector, so a lap
            // counts only when sector 1 is crossed between two crossings of sector 0.
            Sector(0, true, new Vector3(120, 0, 0));
            Sector(1, false, new Vector3(-120, 0, 0));

            GameObject cameras = Make("CameraManager", null);
            // Each group gets two cameras, and its trigger sits at their midpoint minus (40, 10,
            // 0). For StartGroup the midpoint (160, 10, 0) gives (120, 0, 0), on the start/finish
            // line. For FarGroup the midpoint (-80, 12.5, 180) gives (-120, 2.5, 180).
            TVGroup(cameras.transform, "StartGroup", new Vector3(160, 10, -60), new Vector3(160, 10, 60));
            TVGroup(cameras.transform, "FarGroup", new Vector3(-160, 10, 0), new Vector3(0, 15, 360));
            // Added only after both groups and their cameras exist under this object.
            cameras.AddComponent<CameraManager>();

            hud = Make("HUD", null);
            GameObject racePanel = Make("Race", hud.transform);
            // Clock is made inline as MinSec's parent, and the next line finds Milli's parent
            // Clock by name, so these two lines must stay in this order.
            Make("MinSec", Make("Clock", racePanel.transform).transform, typeof(Text));
            Make("Milli", racePanel.transform.Find("Clock"), typeof(Text));
            Make("Text", Make("Laps", racePanel.transform).transform, typeof(Text));
            racePanel.AddComponent<RalbeNix.HUD.Race>();
            // A path with a slash makes each step, so Speedometer and Tachometer each get a child
            // named Text that holds the Text component.
            Panel("Telemetry", typeof(Telemetry), "Speedometer/Text", "Tachometer/Text");
            Panel("Timing", typeof(RalbeNix.HUD.Timing), "Current", "Last", "Best");
            Panel("SessionInfo", typeof(SessionInfo), "SessionName", "SessionTime");
            Make("FPS", hud.transform, typeof(Text), typeof(FPSCounter));
            Make("Ping", hud.transform, typeof(Text), typeof(Ping));
            race.uiResults = Make("Results", hud.transform);

            GameObject admin = Make("Admin", hud.transform);
            GameObject adminPanel = Make("AdminPanel", admin.transform);
            // The admin panel starts hidden. Its buttons call the race manager's session methods
            // directly.
            adminPanel.SetActive(false);
            Button("NextSession", adminPanel.transform, race.NextSession);
            Button("PrevSession", adminPanel.transform, race.PrevSession);
            Button("RestartSession", adminPanel.transform, race.RestartSession);
            admin.AddComponent<AdminControl>();
            // Asks the network client to add a player with controller id 0. DriveButton goes on
            // the same button object.
            Button("Drive", hud.transform, () => ClientScene.AddPlayer(0)).AddComponent<DriveButton>();
        }

        /// <summary>
        /// A trigger box 40 wide in x, 6 tall and 1 deep in z, centred on the given point, so a box
        /// placed at a gate's midpoint on z = 0 spans that gate.
        /// </summary>
        static void Sector(int index, bool isStartFinish, Vector3 position) {
            GameObject go = Place("Sector" + index, null, position, typeof(BoxCollider), typeof(Sector));
            BoxCollider box = go.GetComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(40, 6, 1);
            go.GetComponent<Sector>().index = index;
            go.GetComponent<Sector>().isStartFinish = isStartFinish;
        }

        /// <summary>
        /// A group of TV cameras and a trigger that switches to the second as a boat passes it.
        /// </summary>
        static void TVGroup(Transform parent, string name, params Vector3[] positions) {
            // At least two positions are needed, because the trigger's placement and its camera
            // both read index 1.
            GameObject group = Make(name, parent);
            List<GameObject> cams = new List<GameObject>();
            foreach (Vector3 position in positions) {
                // Names run Camera0, Camera1 and so on, from the count before each camera is
                // added. Each camera is tagged Camera and starts disabled.
                GameObject cam = Make("Camera" + cams.Count, group.transform);
                cam.tag = "Camera";
                cam.transform.localPosition = position;
                cam.AddComponent<Camera>();
                cam.AddComponent<LookatTarget>();
                cam.AddComponent<TargetFieldOfView>();
                CameraManager.DisableCamera(cam);
                cams.Add(cam);
            }
            group.AddComponent<TVCameraGroup>();
            GameObject trigger = Place("Trigger", group.transform, (positions[0] + positions[1]) / 2 - new Vector3(40, 10, 0), typeof(BoxCollider));
            trigger.GetComponent<BoxCollider>().isTrigger = true;
            trigger.GetComponent<BoxCollider>().size = new Vector3(60, 10, 20);
            // Only the second camera is linked to the trigger. Cameras from any further positions
            // are never selected by it.
            trigger.AddComponent<TVCamera>().camera = cams[1];
        }

        static void Panel(string name, Type script, params string[] texts) {
            GameObject panel = Make(name, hud.transform);
            foreach (string path in texts) {
                Transform parent = panel.transform;
                // Reuses a child already made by an earlier path and makes the rest, so the Text
                // component goes only on the last step of each path.
                foreach (string part in path.Split('/')) parent = parent.Find(part) ?? Make(part, parent).transform;
                parent.gameObject.AddComponent<Text>();
            }
            panel.AddComponent(script);
        }

        static GameObject Button(string name, Transform parent, UnityEngine.Events.UnityAction onClick) {
            GameObject go = Make(name, parent, typeof(Button), typeof(Text));
            go.GetComponent<Text>().text = name;
            go.GetComponent<Button>().onClick.AddListener(onClick);
            return go;
        }

        /// <summary>
        /// The hydroplane: an 8 m by 3 m box hull, engine, sounds, network parts, timing, floats,
        /// emitters, onboard cameras, rudder, propeller and canard.
        /// </summary>
        public static GameObject Boat() {
            GameObject boat = Runner.Asset(new GameObject("Boat"));
            Transform t = boat.transform;
            // The hull collider is 3 wide, 1 tall and 8 long, matching the box mesh of half-size
            // 1.5 by 0.5 by 4 set below.
            Make("Hull", t, typeof(BoxCollider)).tag = "Hull";
            t.Find("Hull").GetComponent<BoxCollider>().size = new Vector3(3, 1, 8);
            GameObject onboard = Make("Cameras", t);
            // Both onboard cameras start disabled. The cockpit camera is 1.2 up and 1 back from
            // the centre; the chase camera is 4 up and 15 back.
            CameraManager.DisableCamera(Place("Cockpit", onboard.transform, new Vector3(0, 1.2f, -1), typeof(Camera), typeof(MouseLookCam)));
            CameraManager.DisableCamera(Place("Chase", onboard.transform, new Vector3(0, 4, -15), typeof(Camera)));
            // The rudder and propeller sit below the hull at z = -4, and the canard above it at z
            // = 4. The propeller is turned 180° about y, so its forward axis points to -z.
            Transform rudder = Place("Rudder", t, new Vector3(0, -0.8f, -4)).transform;
            Transform propeller = Place("Propeller", t, new Vector3(0, -0.45f, -4)).transform;
            propeller.localRotation = Quaternion.Euler(0, 180, 0);
            Transform canard = Place("Canard", t, new Vector3(0, 0.5f, 4)).transform;

            // Rigidbody and MeshFilter are added before FloatingObject, which requires both.
            // AudioSource appears twice, so the boat gets two sources.
            foreach (Type type in new[] { typeof(NetworkIdentity), typeof(Rigidbody), typeof(HydroEngine), typeof(AudioSource), typeof(AudioSource),
                typeof(Hydroplane), typeof(Player), typeof(BoatNetworkSync), typeof(RalbeNix.RaceSystem.Timing), typeof(MeshFilter), typeof(MeshRenderer),
                typeof(FloatingObject), typeof(SplashEmitter), typeof(SkidfinEmitter) }) {
                boat.AddComponent(type);
            }
            Rigidbody rb = boat.GetComponent<Rigidbody>();
            rb.mass = 3000;
            rb.drag = 0.1f;
            rb.angularDrag = 1f;
            propeller.gameObject.AddComponent<PropEmitter>().rb = rb;
            // The rudder blade is 0.04 thick, 0.6 tall and 0.5 long; the canard is 2 wide, 0.04
            // thick and 0.5 long. With n = 1 each blade has 12 triangles.
            Wing(rudder, rb, BoxMesh(new Vector3(0.02f, 0.3f, 0.25f), 1), false);
            Wing(canard, rb, BoxMesh(new Vector3(1, 0.02f, 0.25f), 1), true);
            Hydroplane hydroplane = boat.GetComponent<Hydroplane>();
            hydroplane._rudder = rudder;
            hydroplane._propeller = propeller;
            hydroplane._canard = canard;
            // At 4 by 4 squares per face the hull has 192 triangles. FloatingObject reads this
            // mesh in its Start, so it tests depth on many small pieces.
            boat.GetComponent<MeshFilter>().mesh = BoxMesh(new Vector3(1.5f, 0.5f, 4), 4);
            boat.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            return boat;
        }

        /// <summary>
        /// A foil on a part of the boat: a vertical one lifts sideways in the water, a horizontal one
        /// upward in the air. Lift changes sign with the angle of attack, which is ±180 head-on.
        /// </summary>
        static void Wing(Transform part, Rigidbody rb, Mesh blade, bool horizontal) {
            part.gameObject.AddComponent<MeshFilter>().mesh = blade;
            WingOld wing = part.gameObject.AddComponent<WingOld>();
            wing.rb = rb;
            wing.horizontal = horizontal;
            // The vertical rudder works in the water and the horizontal canard in the air.
            wing.water = !horizontal;
            // The lift coefficient reaches -1 at -170° and 1 at 170°, and falls back to 0 at
            // ±180°. The drag coefficient is 1 at ±90° and 0.05 at ±180°.
            wing.Cl = new AnimationCurve(new Keyframe(-180, 0), new Keyframe(-170, -1), new Keyframe(170, 1), new Keyframe(180, 0));
            wing.Cd = new AnimationCurve(new Keyframe(-180, 0.05f), new Keyframe(-90, 1), new Keyframe(90, 1), new Keyframe(180, 0.05f));
        }

        /// <summary>
        /// A box with each face split into n by n squares, wound so the faces point outward.
        /// </summary>
        static Mesh BoxMesh(Vector3 h, int n) {
            // Every square gets its own four vertices, none shared, so a box has 24n² vertices and
            // 12n² triangles: 384 and 192 at n = 4.
            List<Vector3> vertices = new List<Vector3>();
            List<int> triangles = new List<int>();
            // Each face is a corner plus two edge vectors, and the order of the two edges sets
            // that face's winding. The first face lies at x = +h.x and spans y, then z.
            Vector3[][] faces = {
                new[] { new Vector3(h.x, -h.y, -h.z), new Vector3(0, 2 * h.y, 0), new Vector3(0, 0, 2 * h.z) },
                new[] { new Vector3(-h.x, -h.y, -h.z), new Vector3(0, 0, 2 * h.z), new Vector3(0, 2 * h.y, 0) },
                new[] { new Vector3(-h.x, h.y, -h.z), new Vector3(0, 0, 2 * h.z), new Vector3(2 * h.x, 0, 0) },
                new[] { new Vector3(-h.x, -h.y, -h.z), new Vector3(2 * h.x, 0, 0), new Vector3(0, 0, 2 * h.z) },
                new[] { new Vector3(-h.x, -h.y, h.z), new Vector3(2 * h.x, 0, 0), new Vector3(0, 2 * h.y, 0) },
                new[] { new Vector3(-h.x, -h.y, -h.z), new Vector3(0, 2 * h.y, 0), new Vector3(2 * h.x, 0, 0) },
            };
            foreach (Vector3[] f in faces) {
                for (int i = 0; i < n; i++) {
                    for (int j = 0; j < n; j++) {
                        int start = vertices.Count;
                        foreach (Vector3 corner in new[] { new Vector3(i, j, 0), new Vector3(i + 1, j, 0), new Vector3(i + 1, j + 1, 0), new Vector3(i, j + 1, 0) }) {
                            // Grid point (i, j) maps to corner + edge1·i/n + edge2·j/n. With n =
                            // 4, i = 1 and j = 3, it lands a quarter of the way along the first
                            // edge and three quarters along the second.
                            vertices.Add(f[0] + f[1] * (corner.x / n) + f[2] * (corner.y / n));
                        }
                        // Each square gets two triangles, 0-1-2 and 0-2-3, which keep the face's
                        // winding.
                        triangles.AddRange(new[] { start, start + 1, start + 2, start, start + 2, start + 3 });
                    }
                }
            }
            // Vertices are assigned before the triangles that index into them. No normals or UVs
            // are set.
            return new Mesh { vertices = vertices.ToArray(), triangles = triangles.ToArray() };
        }
    }
}
