/*
 * Holds session limits: race and qualifying lap counts, plus race countdown, qualifying and
 * practice durations in seconds.
 */
using UnityEngine;

namespace RalbeNix.RaceSystem {
	public class Rules : MonoBehaviour {
		public static Rules instance;

		public int raceLength = 3;
        public float raceStartClock = 300f;
        public int qualifyingLength = 4;
        public float qualifyingTime = 900f;
		public float practiceTime = 3600f;

		void Start() {
			instance = this;
		}
	}
}
