using UnityEngine;

/// <summary>
/// One triangle of a hull whose centre is under the water.
/// </summary>
public class BuoyTri
{
	public Vector3 center;
	// Negative under the water.
	public float distanceToSurface;
	// Unit normal of the triangle.
	public Vector3 crossUV;
	public float area;
	public Vector3 velocity;
	public float velocityMagnitude;
	// The water's drag on the triangle.
	public Vector3 dynamicForce;

	public BuoyTri(Vector3 a, Vector3 b, Vector3 c, float distanceToSurface)
	{
		center = (a + b + c) / 3f;
		this.distanceToSurface = distanceToSurface;
		Vector3 cross = Vector3.Cross(b - a, c - a);
		crossUV = cross.normalized;
		area = cross.magnitude / 2f;
	}
}
