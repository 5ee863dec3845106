/*
 * Plain data holder for a session's type, status, name, time and lap count.
 */
using UnityEngine;

namespace RalbeNix.RaceSystem {
    public class Session {

        public SessionTypes type = SessionTypes.Practice;
        public SessionStates status = SessionStates.Milling;
        public string name;
        public double time = 0;
        public int laps;
    }
}
