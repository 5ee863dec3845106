using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Floats its object's mesh: each step every triangle under the water pushes the hull up by the
/// water's pressure and drags it by its velocity through the water.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(MeshFilter))]
public class FloatingObject : MonoBehaviour
{
	public List<BuoyTri> underwaterTris = new List<BuoyTri>();

	// kg/m3
	public float waterDensity = 1025f;
	// Drag of a face that pushes water ahead of it.
	public float dragCoefficient = 1f;
	// Drag of water sliding along a face.
	public float frictionCoefficient = 0.01f;

	private Rigidbody rb;
	private Mesh mesh;

	void Start()
	{
		rb = GetComponent<Rigidbody>();
		mesh = GetComponent<MeshFilter>().mesh;
	}

	void FixedUpdate()
	{
		underwaterTris.Clear();
		Vector3[] vertices = mesh.vertices;
		int[] triangles = mesh.triangles;

		for (int i = 0; i + 2 < triangles.Length; i += 3)
		{
			Vector3 a = transform.TransformPoint(vertices[triangles[i]]);
			Vector3 b = transform.TransformPoint(vertices[triangles[i + 1]]);
			Vector3 c = transform.TransformPoint(vertices[triangles[i + 2]]);
			float distance = WaterController.current.DistanceToWater((a + b + c) / 3f, Time.time);
			if (distance >= 0)
			{
				continue;
			}

			BuoyTri tri = new BuoyTri(a, b, c, distance);
			tri.velocity = rb.GetPointVelocity(tri.center);
			tri.velocityMagnitude = tri.velocity.magnitude;

			float facing = Mathf.Max(Vector3.Dot(tri.crossUV, tri.velocity.normalized), 0f);
			tri.dynamicForce = -0.5f * waterDensity * tri.area * (dragCoefficient * facing + frictionCoefficient) * tri.velocityMagnitude * tri.velocity;

			// Pressure grows with depth and pushes in against the face.
			Vector3 buoyancy = waterDensity * -Physics.gravity.y * distance * tri.area * tri.crossUV;

			rb.AddForceAtPosition(buoyancy + tri.dynamicForce, tri.center);
			underwaterTris.Add(tri);
		}
	}
}
