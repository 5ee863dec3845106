// Stand-in for the water renderer (BelroRa.Water): a calm surface at the Water object's height.
// Written from the game scripts' calls; no waves are drawn or simulated.
using UnityEngine;

namespace BelroRa.Water {
    public class Water : MonoBehaviour {
        public float GetHeightAt(float x, float z, float time) { return transform.position.y; }

        public float GetHeightAt(float x, float z, float spectrumStart, float spectrumEnd, float time) { return transform.position.y; }
    }
}
