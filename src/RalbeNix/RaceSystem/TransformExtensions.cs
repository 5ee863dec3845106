/*
 * Adds a breadth-first search by name over every descendant of a transform. The transform itself
 * is never compared, and null means no descendant has that name.
 */
using UnityEngine;

namespace RalbeNix.RaceSystem {
    public static class TransformExtensions {
        /// <summary>
        /// The first descendant with that name, at any depth, nearer levels first.
        /// </summary>
        public static Transform FindDeepChild(this Transform parent, string name) {
            System.Collections.Generic.Queue<Transform> queue = new System.Collections.Generic.Queue<Transform>();
            queue.Enqueue(parent);
            while (queue.Count > 0) {
                Transform t = queue.Dequeue();
                for (int i = 0; i < t.childCount; i++) {
                    Transform child = t.GetChild(i);
                    // Each child is tested when it is first reached, so at equal depth a child of
                    // an earlier-searched parent wins, then the earlier sibling.
                    if (child.name == name) {
                        return child;
                    }
                    queue.Enqueue(child);
                }
            }
            return null;
        }
    }
}
