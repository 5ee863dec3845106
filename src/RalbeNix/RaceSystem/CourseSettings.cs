/*
 * Derives course geometry every frame from two groups of buoys found by name in the scene. Start
 * publishes the component through the static instance and looks up both groups. Update then
 * recomputes the course length and centre from the inner buoys, and rebuilds the checkpoint list
 * and a closed Bézier path from matching inner and outer buoys. Children of the two groups are
 * paired by sibling index, so both groups need to list their buoys in the same order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalbeNix.RaceSystem
{
    public class CourseSettings : MonoBehaviour
    {
        public static CourseSettings instance;
        public new string name;
        public string location;

        public List<Checkpoint> checkpoints = new List<Checkpoint>();
        public double length;
        public Vector3 courseCenter;

        private GameObject innerBuoys;
        private GameObject outerBuoys;

        /// <summary>
        /// Closed path through the checkpoint centres, replaced with a new object on each rebuild.
        /// </summary>
        public CubicBezierPath checkpointPath;

        public CourseSettings()
        {
        }

        private void Start()
        {
            instance = this;
            innerBuoys = GameObject.Find("InnerBuoys");
            outerBuoys = GameObject.Find("OuterBuoys");
            CalculateCourseLength();
        }

        private void Update()
        {
            CalculateCourseLength();
            GenerateCheckpoints();
        }

        /// <summary>
        /// Sums the horizontal (x, z) gaps between consecutive inner buoys plus the closing gap
        /// from the last buoy back to the first, so height is ignored. The sum is scaled by
        /// 0.000621371 and rounded to two decimals.
        /// </summary>
        private void CalculateCourseLength()
        {
            if (innerBuoys == null)
            {
                innerBuoys = GameObject.Find("InnerBuoys");
            }
            if (innerBuoys != null)
            {
                Vector3 avg = new Vector3();
                Transform t = innerBuoys.transform;
                int count = innerBuoys.transform.childCount;
                float length = 0;
                for (int i = 1; i < count; i++)
                {
                    Transform prev = t.GetChild(i - 1);
                    Transform curr = t.GetChild(i);
                    length += Vector2.Distance(new Vector2(prev.position.x, prev.position.z), new Vector2(curr.position.x, curr.position.z));
                    // The loop adds children 0 to count-2 and the last child is added after it, so
                    // with three buoys children 0, 1 and 2 are each counted once before dividing
                    // by 3.
                    avg = avg + prev.position;
                }
                Transform first = t.GetChild(0);
                Transform last = t.GetChild(count - 1);
                avg = avg + last.position;
                avg = avg / count;
                courseCenter = avg;
                length += Vector2.Distance(new Vector2(last.position.x, last.position.z), new Vector2(first.position.x, first.position.z));
                this.length = System.Math.Round((length * 0.000621371f), 2);
            }
        }

        private void GenerateCheckpoints()
        {
            if (outerBuoys == null)
            {
                outerBuoys = GameObject.Find("OuterBuoys");
            }
            if (outerBuoys != null)
            {
                // Cleared first because the list is rebuilt on every frame.
                checkpoints.Clear();
                int count = innerBuoys.transform.childCount;
                Transform innerTransform = innerBuoys.transform;
                Transform outerTransform = outerBuoys.transform;
                // Distances run cumulatively in 3D between gate centres, with the first checkpoint
                // left at 0. The closing segment back to the first gate is not added. Example:
                // centres 10 apart give distances 0, 10 and 20.
                float length = 0;
                List<Vector3> cps = new List<Vector3>();
                for (int i = 0; i < count; i++)
                {
                    Checkpoint cp = new Checkpoint(innerTransform.GetChild(i).position, outerTransform.GetChild(i).position);
                    if (i > 0)
                    {
                        length += Vector3.Distance(checkpoints[i - 1].center, cp.center);
                        cp.distance = length;
                    }
                    checkpoints.Add(cp);
                    cps.Add(cp.center);
                }
                checkpointPath = new CubicBezierPath(cps.ToArray(), CubicBezierPath.Type.Closed);
            }
        }
    }
}
