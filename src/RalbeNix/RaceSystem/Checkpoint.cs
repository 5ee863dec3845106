/*
 * Holds a gate between two points; the constructor derives the midpoint and width, and leaves
 * distance at zero for the caller to fill in.
 */
using UnityEngine;

namespace RalbeNix.RaceSystem
{
    public class Checkpoint
    {
        public Vector3 left;
        public Vector3 center;
        public Vector3 right;
        public float width;
        public float distance;

        public Checkpoint(Vector3 left, Vector3 right)
        {
            this.left = left;
            this.right = right;

            center = Vector3.Lerp(this.left, this.right, 0.5f);
            width = Vector3.Distance(left, right);
            distance = 0;
        }
    }
}
