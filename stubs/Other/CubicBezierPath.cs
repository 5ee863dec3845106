// Stand-in for the outside cubic Bezier path helper: a smooth path of cubic segments through the
// knots. Written from the game scripts' calls.
using UnityEngine;

public class CubicBezierPath {
    public enum Type { Closed }

    /// <summary>
    /// Knot, two control points, next knot, and so on; the last segment ends at the first knot.
    /// </summary>
    public readonly Vector3[] points;

    public CubicBezierPath(Vector3[] knots, Type type) {
        int n = knots.Length;
        points = new Vector3[n * 3 + 1];
        for (int i = 0; i < n; i++) {
            Vector3 next = knots[(i + 1) % n];
            points[i * 3] = knots[i];
            points[i * 3 + 1] = knots[i] + Tangent(knots, i);
            points[i * 3 + 2] = next - Tangent(knots, i + 1);
        }
        points[n * 3] = knots[0];
    }

    /// <summary>
    /// A third of the way from the previous knot to the next, so the path turns smoothly.
    /// </summary>
    static Vector3 Tangent(Vector3[] knots, int i) {
        int n = knots.Length;
        return (knots[(i + 1) % n] - knots[(i + n - 1) % n]) / 6f;
    }
}
