/*
 * Marks a track sector by index and flags the start/finish sector.
 */
using UnityEngine;

namespace RalbeNix {
    public class Sector : MonoBehaviour {

        public bool isStartFinish = false;
        public int index;
    }
}
