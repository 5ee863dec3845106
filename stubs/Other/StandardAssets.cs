// Stand-in for the engine's standard assets (UnityStandardAssets): virtual input axes and buttons that
// host/ sets, and the cameras that follow a target. Written from the game scripts' calls.
using System.Collections.Generic;
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput {
    public static class CrossPlatformInputManager {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly HashSet<string> buttons = new HashSet<string>();

        public static float GetAxis(string name) {
            float value;
            return axes.TryGetValue(name, out value) ? value : 0f;
        }

        public static bool GetButton(string name) { return buttons.Contains(name); }

        public static void SetAxis(string name, float value) { axes[name] = value; }

        public static void SetButton(string name, bool down) {
            if (down) buttons.Add(name);
            else buttons.Remove(name);
        }
    }
}

namespace UnityStandardAssets.Cameras {
    /// <summary>
    /// Turns its object to face the target each frame.
    /// </summary>
    public class LookatTarget : MonoBehaviour {
        Transform target;

        public void SetTarget(Transform newTarget) { target = newTarget; }

        void Update() {
            if (target) transform.rotation = Quaternion.LookRotation(target.position - transform.position);
        }
    }

    /// <summary>
    /// Narrows or widens its camera's view so a target of 10 metres fills the same share of it at
    /// any distance.
    /// </summary>
    public class TargetFieldOfView : MonoBehaviour {
        Transform target;

        public void SetTarget(Transform newTarget) { target = newTarget; }

        void Update() {
            if (!target) return;
            float distance = Vector3.Distance(target.position, transform.position);
            GetComponent<Camera>().fieldOfView = Mathf.Clamp(2f * Mathf.Atan(10f / Mathf.Max(distance, 0.01f)) * Mathf.Rad2Deg, 1f, 100f);
        }
    }
}
