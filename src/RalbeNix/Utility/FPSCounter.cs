/*
 * Shows frames per second in a Text on the same object. It averages over batches of frames using
 * unscaled time, so the time scale does not affect it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RalbeNix.Utility {
    public class FPSCounter : MonoBehaviour {
        private Text label;
        private int frameCount;
        private float timeSum;

        // Use this for initialization
        void Awake() {
            label = GetComponent<Text>();
        }

        // Update is called once per frame
        void Update() {
            frameCount++;
            timeSum += Time.unscaledDeltaTime;

            // The batch resets after 11 frames. For example, 11 frames in 0.2 s show FPS: 55.0.
            if (frameCount > 10) {
                label.text = "FPS: " + (frameCount / timeSum).ToString("0.0");
                frameCount = 0;
                timeSum = 0;
            }
        }
    }
}
