// Stand-in for the outside cubic Bezier path helper: the scripts build a closed path through the
// knots and read nothing of it back. Written from the game scripts' calls.
using UnityEngine;

public class CubicBezierPath {
    public enum Type { Closed }

    public CubicBezierPath(Vector3[] knots, Type type) { }
}
